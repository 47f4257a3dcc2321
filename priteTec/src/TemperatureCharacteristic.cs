/*
 * Shows a temperature channel in the selected temperature unit. setSelectedUnit stores the unit
 * and re-reads, and the ConvertValue override converts floating-point readings to fahrenheit when
 * that unit is chosen, leaving every other case to the base text. Until setSelectedUnit runs, the
 * unit is the enum's default value.
 */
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
    public class TemperatureCharacteristic : Characteristic
    {
        public override bool IsTemperatureCharacteristic
        {
            get { return true; }
        }
        private EDisplayTemperaturUnit selectedTemperatureUnit { get; set; }
        public override string Unit
        {
            get
            {
                return selectedTemperatureUnit.ToString();
            }

        }
        public TemperatureCharacteristic(CalsariaCharacteristicBase characteristic, CancellationToken token) : base(characteristic, token)
        {
        }

        /// <summary>
        /// The device gives °C; fahrenheit is converted from it.
        /// </summary>
        public override string ConvertValue(CalsariaValueBase value)
        {
            string text = base.ConvertValue(value);
            if (selectedTemperatureUnit != EDisplayTemperaturUnit.fahrenheit || !(value?.ValueObj is double || value?.ValueObj is float))
            {
                return text;
            }
            // Example: 25 °C gives 25 × 9 / 5 + 32 = 77, printed as "77"; the format keeps up to
            // six decimals and always uses a dot.
            return (System.Convert.ToDouble(value.ValueObj) * 9 / 5 + 32).ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void setSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {
            selectedTemperatureUnit = selectedUnitTemperature;
            Get(CancellationToken.None);
        }
    }
}
