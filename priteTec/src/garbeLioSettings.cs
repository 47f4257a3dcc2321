/*
 * Holds the user's preferences: the selected interface, the standard and extended address ranges
 * (1–30 and 100–120 by default), protocols, display units, channels and two feature flags. Load
 * and Save are empty virtual hooks for a subclass to fill in.
 */
using System.Text.Json;
using Calsaria.Units;

namespace priteTec
{
    public class garbeLioSettings
    {
        public string SelectedInterface { get; set; } = "";
        public int StdAddressStart { get; set; } = 1;
        public int StdAddressEnd { get; set; } = 30;
        public int ExtAddressStart { get; set; } = 100;
        public int ExtAddressEnd { get; set; } = 120;
        public int SelectedProtocols { get; set; }
        public EDisplayInclinationUnit InclinationUnit { get; set; } = EDisplayInclinationUnit.deg;
        public EDisplayTemperaturUnit TemperatureUnit { get; set; }
        public string Channels { get; set; } = "";
        public bool AdvancedEnabled { get; set; }
        public bool TunneledWyDcpEnabled { get; set; }

        public string FirmwareFilesFolder;
        public virtual void Load()
        {
        }

        public virtual void Save()
        {
        }
    }
}
