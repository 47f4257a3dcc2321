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
    /// <summary>
    /// Reports the selected temperature unit's name as its unit. Before setSelectedUnit it is the
    /// enum's default value.
    /// </summary>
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

        public override void setSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {
            // The inclination argument is ignored. The re-read runs without a token.
            selectedTemperatureUnit = selectedUnitTemperature;
            Get(CancellationToken.None);
        }
    }
}
