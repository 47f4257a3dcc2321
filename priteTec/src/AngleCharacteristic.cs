/*
 * Shows an inclination channel's value in a user-chosen angle unit. Characteristic reads the raw
 * value and passes it to the ConvertValue override here. That override wraps doubles and floats in
 * an Angle built with the unit matching the selected display unit, then formats it with per-unit
 * step and format settings. setSelectedUnit changes the unit and re-reads at once, so Value and
 * Unit stay in step. Field initializers run before the base constructor, so the read inside
 * Characteristic's constructor already sees deg, while the step and format maps stay empty until
 * this constructor's body runs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;


using Calsaria.WyBus;
using Calsaria.Units;
using System.Windows.Media.Animation;
using System.Text.Json;
using Serilog;

namespace priteTec
{
    public class AngleCharacteristic : Characteristic
    {

        /// <summary>
        /// The displayed unit text comes straight from the enum member name via ToString, so
        /// renaming an enum member changes what the user sees.
        /// </summary>
        private EDisplayInclinationUnit selectedAngleUnit { get; set; } = EDisplayInclinationUnit.deg;


        public override string Unit
        {
            get
            {
                return selectedAngleUnit.ToString();
            }
        }


        public override bool IsAngleCharacteristic
        {
            get { return true; }
        }

        /// <summary>
        /// A display unit missing from these maps keeps whatever step size and format settings the
        /// Angle has by default; rad has no step size entry here.
        /// </summary>
        private Dictionary<EDisplayInclinationUnit, int> _stepSize = new Dictionary<EDisplayInclinationUnit, int>();
        private Dictionary<EDisplayInclinationUnit, UnitFormatSettings> _formatSettings = new Dictionary<EDisplayInclinationUnit, UnitFormatSettings>();

        public AngleCharacteristic(CalsariaCharacteristicBase characteristic, CancellationToken token) : base(characteristic, token)
        {
            _stepSize[EDisplayInclinationUnit.um_m] = 200;
            _stepSize[EDisplayInclinationUnit.mm_m] = 20;
            _stepSize[EDisplayInclinationUnit.deg] = 5;
            _stepSize[EDisplayInclinationUnit.mRad] = 2;

            _formatSettings[EDisplayInclinationUnit.mRad] = new UnitFormatSettings(1, 2);
        }

        private string formatAngle(Angle a, EDisplayInclinationUnit unit)
        {
            if (_stepSize.ContainsKey(unit))
            {
                // The Angle is changed in place just before ToString(false), so these settings
                // apply to this one formatted string only.
                a.StepSize = _stepSize[unit];
            }
            if (_formatSettings.ContainsKey(unit))
            {
                a.UnitFormatSettings = _formatSettings[unit];
            }
            return a.ToString(false);
        }

        private static readonly Dictionary<EDisplayInclinationUnit, AngleUnit> _angleUnits = new Dictionary<EDisplayInclinationUnit, AngleUnit>
        {
            { EDisplayInclinationUnit.deg, AngleUnit.Degree_dms },
            { EDisplayInclinationUnit.mm_m, AngleUnit.MilliMeterPerMeter },
            { EDisplayInclinationUnit.um_m, AngleUnit.MicroMeterPerMeter },
            { EDisplayInclinationUnit.rad, AngleUnit.Radian },
            { EDisplayInclinationUnit.mRad, AngleUnit.MilliRadian },
        };

        /// <summary>
        /// The device gives radians, shown here in the selected unit (deg as degrees, minutes and
        /// seconds). Raw and non-numeric values pass through unconverted.
        /// </summary>
        public override string ConvertValue(CalsariaValueBase value)
        {
            string text = base.ConvertValue(value);
            if (!(value?.ValueObj is double || value?.ValueObj is float) || !_angleUnits.ContainsKey(selectedAngleUnit))
            {
                return text;
            }
            return formatAngle(new Angle(System.Convert.ToDouble(value.ValueObj), _angleUnits[selectedAngleUnit]), selectedAngleUnit);
        }


        public override void setSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {
            selectedAngleUnit = selectedUnitInclination;
            Get(CancellationToken.None);
        }

    }
}
