/*
 * Gives sinks a shared plain-text line format: timestamp, short level name and rendered message,
 * plus the exception text when there is one.
 */
using Serilog.Events;
using System;

namespace Calsaria.Logging
{
    public class SinkBase
    {
        protected string FormatLogEvent(LogEvent logEvent)
        {
            var dateFormatted = logEvent.Timestamp.ToString("d.M.yyyy HH:mm:ss.fff");
            // Padding to five characters keeps messages aligned: "ERR" becomes "ERR  ", while
            // "FATAL" already fills the width.
            var levelFormatted = GetShortLevelName(logEvent.Level).PadRight(5);
            var messageFormatted = logEvent.RenderMessage();
            var logData = $"[{dateFormatted}] [{levelFormatted}] " + messageFormatted;
            if (logEvent.Exception != null)
            {
                // The exception text, including its stack trace, starts on a new line after the
                // message.
                logData += "\n" + logEvent.Exception?.ToString();
            }
            return logData;
        }

        protected string GetShortLevelName(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Verbose: return "VRB";
                case LogEventLevel.Debug: return "DBG";
                case LogEventLevel.Information: return "INFO";
                case LogEventLevel.Warning: return "WARN";
                case LogEventLevel.Error: return "ERR";
                case LogEventLevel.Fatal: return "FATAL";
                default: return "LOG";
            }
        }
    }
}
