/*
 * Sets up the process-wide Serilog logger once, through InitLogDefault overloads and
 * InitLogWithHttp that share one guard flag, and tears it down with Deinitialize so it can be set
 * up again. _initLog writes either only to caller-supplied sinks or, when none are given, to a
 * coloured console, an optional in-memory BufferedSink and an optional log file. One shared
 * LoggingLevelSwitch filters every configuration, so LogLevel changes filtering at run time
 * without rebuilding the logger. GetBufferedMessages and ClearMessagesBuffer work on the
 * BufferedSink held in a static field, which exists only when buffering was switched on.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;
using Serilog.Sinks.Http;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Calsaria.Logging
{
    public static class CalsariaLogger
    {
        /// <summary>
        /// Set by the first init call and cleared only by Deinitialize; while it is set, any
        /// further init call just logs a notice and returns.
        /// </summary>
        static bool _init = false;

        static LogEventLevel _logLevel = LogEventLevel.Information;
        static BufferedSink _bufferedSink = null;
        /// <summary>
        /// Logger configuration for future reference if some changes occurs in configuration
        /// </summary>
        public static LoggerConfiguration configuration = null;

        /// <summary>
        /// Shared by both init paths; the built logger reads its minimum level through this switch,
        /// so level changes reach an already-created logger.
        /// </summary>
        static LoggingLevelSwitch _logLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information)
        {
            MinimumLevel = LogEventLevel.Information
        };

        public static LogEventLevel LogLevel
        {
            get => _logLevel;
            set
            {
                _logLevel = value;
                // Updating the switch as well as the field is what makes the new level apply to
                // events logged from now on.
                _logLevelSwitch.MinimumLevel = value;
            }
        }

        /// <summary>
        /// Unlike the other overloads, this one defaults to no buffering and no log file, which
        /// leaves console output only.
        /// </summary>
        public static void InitLogDefault(int maxSize = 0)
        {
            InitLogDefault((string?)null, maxSize);
        }
        public static void InitLogDefault(string? logfilePath, int maxSize = 1000)
        {
            _initLog(logfilePath, new List<ILogEventSink>(), maxSize);
        }
        /// <summary>
        /// With a non-empty list only those sinks are used, so console, file and buffering are all
        /// skipped.
        /// </summary>
        public static void InitLogDefault(string? logfilePath, List<ILogEventSink> sinks)
        {
            _initLog(logfilePath, sinks, 0);
        }

        /// <summary>
        /// Initialize Log by combination of Console and File logging.
        /// </summary>
        public static void InitLogDefault(Assembly assembly, List<ILogEventSink> sinks)
        {
            _initLogFromAssembly(assembly, sinks, 0);
        }

        /// <summary>
        /// Initialize Log by combination of Console and File logging.
        /// </summary>
        /// <param name="maxSize">Max size is messages count. 0 (default) means no buffering</param>
        public static void InitLogDefault(Assembly assembly, int maxSize = 1000)
        {
            _initLogFromAssembly(assembly, new List<ILogEventSink>(), maxSize);
        }

        /// <summary>
        /// When the directory can't be created, logfilePath stays null, so _initLog runs without a
        /// file sink and logs the missing-logfile warning.
        /// </summary>
        static void _initLogFromAssembly(Assembly assembly, List<ILogEventSink> sinks, int maxSize = 1000)
        {
            // Log file
            var version = FileVersionInfo.GetVersionInfo(assembly.Location);
            // Logs go under the common documents folder, e.g.
            // CommonDocuments\Calsaria\<ProductName>\log\<ProductName>.log.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Calsaria", version.ProductName, "log");
            string logfilePath = null;
            try
            {
                Directory.CreateDirectory(dir);
                logfilePath = Path.Combine(dir, version.ProductName + ".log");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Create log directory " + dir + " failed. " + ex.Message);
            }
            _initLog(logfilePath, sinks, maxSize);
        }

        private static void _initLog(string? logfilePath, List<ILogEventSink> sinks, int maxSize = 1000)
        {
            if (_init)
            {
                Log.Information("Logger already initialized");
                return;
            }
            _init = true;

            configuration = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(_logLevelSwitch);

            // Any supplied sink replaces the built-in outputs entirely, so maxSize and logfilePath
            // have no effect in this branch.
            if (sinks != null && sinks.Count > 0)
            {
                foreach (var sink in sinks)
                {
                    configuration.WriteTo.Sink(sink);
                }
            }
            else
            {
                #region Log output configuration
                configuration.WriteTo.Sink(new ColorConsoleSink());

                if (maxSize > 0)
                {
                    _bufferedSink = new BufferedSink(maxSize);
                    configuration.WriteTo.Sink(_bufferedSink);
                }

                if (logfilePath != null)
                {
                    // The file sink accepts every level the switch lets through and caps the file
                    // at 1024*1024*1024 = 1,073,741,824 bytes; shared lets several processes
                    // append to the same file, and buffered false writes each event straight
                    // through.
                    configuration.WriteTo.File(
                        logfilePath,
                        LogEventLevel.Verbose,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 1024 * 1024 * 1024,
                        shared: true,
                        buffered: false);
                }

                #endregion
            }

            // Assigned once every sink is configured, and before the notices below, so they reach
            // the new sinks.
            Log.Logger = configuration.CreateLogger();

            // These notices are logged only for the built-in outputs, where the file path and
            // buffer size actually apply.
            if (sinks == null || sinks.Count == 0)
            {
                if (logfilePath == null)
                {
                    Log.Warning("NO Logfile specified");
                }
                else
                {
                    Log.Information("Logfile location is " + logfilePath);
                }
                if (maxSize > 0)
                {
                    Log.Information($"Log buffering is enabled (max {maxSize} entries)");
                }
            }
        }

        /// <summary>
        /// Shares the init guard and level switch with _initLog, but sets neither the configuration
        /// field nor a buffered sink, so GetBufferedMessages returns an empty collection after this
        /// path.
        /// </summary>
        public static void InitLogWithHttp(string programName, string logUri, string? logfilePath)
        {
            if (_init)
            {
                Log.Information("Logger already initialized");
                return;
            }
            _init = true;

            #region Log output configuration
            var loggerConfig = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(_logLevelSwitch)
                .WriteTo.Sink(new ColorConsoleSink());

            if (logfilePath != null)
            {
                loggerConfig.WriteTo.File(
                    logfilePath,
                    LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    shared: true,
                    buffered: false);
            }

            // Events are batched and posted every second through CustomHttpClient, which tags each
            // request with program and machine names; a null queue limit leaves the in-memory
            // queue unbounded.
            loggerConfig.WriteTo.Http(logUri, queueLimitBytes: null, httpClient: new CustomHttpClient(programName), period: TimeSpan.FromSeconds(1));

            #endregion

            Log.Logger = loggerConfig.CreateLogger();
        }

        /// <summary>
        /// Call this to deinit log. E.g before exit
        /// </summary>
        public static void Deinitialize()
        {
            Log.Information("Logger deinitialized");
            // Flushes and closes the sinks (pending HTTP batches are posted, the log file is
            // released); Log.Logger stays silent until the next init.
            Log.CloseAndFlush();
            // Clearing the flag lets a later init call build a new logger.
            _init = false;
        }

        /// <summary>
        /// Get buffered messages
        /// </summary>
        public static IReadOnlyCollection<string> GetBufferedMessages()
        {
            // Null when buffering was never enabled (maxSize 0 or custom sinks), so callers get an
            // empty collection instead of an exception.
            if (_bufferedSink == null)
                return Array.Empty<string>();
            return _bufferedSink.GetBufferedMessages();
        }

        /// <summary>
        /// Clear messages buffer
        /// </summary>
        public static void ClearMessagesBuffer()
        {
            _bufferedSink?.Clear();
        }
    }
}
