/*
 * Round-trips the start settings through their JSON file in the shared application-data folder,
 * and checks that a corrupt file falls back to defaults.
 */
using priteTec;

namespace priteTec.Tests;

public class SettingsTests
{
    [Fact]
    public void StartSettingsPersistAsJsonInTheConfigFolder()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", "priteTec", "config", "garbeLio.json");
        // The file may belong to real runs, so its content is kept and restored, or the file
        // deleted if it did not exist.
        var kept = File.Exists(path) ? File.ReadAllText(path) : null;
        try
        {
            // SelectedInterface holds a JSON array as text, so it travels in the file as a string.
            var saved = new garbeLioSettingsFile
            {
                SelectedInterface = "[\"sim://rs485/1\"]",
                StdAddressEnd = 12,
                SelectedProtocols = 3,
                InclinationUnit = EDisplayInclinationUnit.mm_m,
                TemperatureUnit = EDisplayTemperaturUnit.fahrenheit,
                AdvancedEnabled = true,
                FirmwareFilesFolder = "/tmp/firmware",
            };
            saved.Save();

            var loaded = new garbeLioSettingsFile();
            loaded.Load();
            Assert.Equal(saved.SelectedInterface, loaded.SelectedInterface);
            Assert.Equal(12, loaded.StdAddressEnd);
            Assert.Equal(3, loaded.SelectedProtocols);
            Assert.Equal(EDisplayInclinationUnit.mm_m, loaded.InclinationUnit);
            Assert.Equal(EDisplayTemperaturUnit.fahrenheit, loaded.TemperatureUnit);
            Assert.True(loaded.AdvancedEnabled);
            Assert.Equal("/tmp/firmware", loaded.FirmwareFilesFolder);

            // Unparsable JSON makes Load keep the defaults, among them an address end of 30.
            File.WriteAllText(path, "{ not json");
            var defaults = new garbeLioSettingsFile();
            defaults.Load();
            Assert.Equal(30, defaults.StdAddressEnd);
        }
        finally
        {
            if (kept == null)
                File.Delete(path);
            else
                File.WriteAllText(path, kept);
        }
    }
}
