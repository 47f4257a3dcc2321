/*
 * Starts the WPF application: logging comes first, then the settings are loaded, and the garbeLio
 * window is initialised with them and run, and logging ends after Run returns.
 * garbeLioSettingsFile keeps the settings as JSON under the common application data folder, in a
 * folder named after the executable's product name. Load fills this same instance from that file
 * and Save writes it back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using Calsaria.Logging;
using Serilog;

namespace priteTec
{
    /// <summary>
    /// The start: logging (log file and message buffer, as the About box expects them), the settings,
    /// then the garbeLio window on a bus it starts itself.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF needs its UI thread to be a single-threaded apartment; without this attribute,
        /// creating the Application or the window throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            CalsariaLogger.InitLogDefault(Assembly.GetExecutingAssembly());
            var app = new Application();
            var settings = new garbeLioSettingsFile();
            settings.Load();

            var window = new garbeLioWindow();
            window.Initialize(settings, null);
            // Run blocks until the application shuts down, so Deinitialize runs only after the
            // window has closed.
            app.Run(window);
            CalsariaLogger.Deinitialize();
        }
    }

    /// <summary>
    /// Keeps the settings as JSON in the config folder beside wyBus.ini.
    /// </summary>
    public class garbeLioSettingsFile : garbeLioSettings
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        private readonly string _path;

        public garbeLioSettingsFile()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", version.ProductName, "config", "garbeLio.json");
        }

        public override void Load()
        {
            // A missing file is no error: every setting keeps its default value.
            if (!File.Exists(_path))
            {
                return;
            }
            try
            {
                // Save serializes through the same base type garbeLioSettings, so the file holds
                // just that type's members and reads back into it. The result is a new object, so
                // its properties are copied onto this instance.
                var loaded = JsonSerializer.Deserialize<garbeLioSettings>(File.ReadAllText(_path), _options);
                foreach (var property in typeof(garbeLioSettings).GetProperties())
                {
                    property.SetValue(this, property.GetValue(loaded));
                }
                FirmwareFilesFolder = loaded.FirmwareFilesFolder;
            }
            catch (JsonException e)
            {
                // Only malformed JSON is caught here; an IOException or
                // UnauthorizedAccessException from reading the file still reaches the caller.
                Log.Warning("Settings " + _path + " not readable, defaults are used: " + e.Message);
            }
        }

        public override void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonSerializer.Serialize<garbeLioSettings>(this, _options));
            }
            catch (Exception e)
            {
                // Every failure, including one from creating the folder, is only logged, so a save
                // that fails does not stop the application.
                Log.Error("Save settings " + _path + " failed: " + e.Message);
            }
        }
    }
}
