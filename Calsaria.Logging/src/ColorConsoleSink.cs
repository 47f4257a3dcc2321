/*
 * Writes each log event to the console as one line, formatted by SinkBase, in a colour chosen by
 * its level, then restores the previous colour.
 */
using Serilog.Core;
using Serilog.Events;
using System;

namespace Calsaria.Logging
{
    public class ColorConsoleSink : SinkBase, ILogEventSink
    {
        private readonly object _syncRoot = new object();

        public void Emit(LogEvent logEvent)
        {
            if (logEvent == null)
            {
                return;
            }

            // The lock keeps the colour change, write and restore of concurrent Emit calls on this
            // instance from interleaving, which would print lines in the wrong colour.
            lock (_syncRoot)
            {
                var msg = FormatLogEvent(logEvent);

                var currentForeground = Console.ForegroundColor;
                Console.ForegroundColor = GetColor(logEvent.Level);

                Console.WriteLine(msg);

                Console.ForegroundColor = currentForeground;
            }
        }

        /// <summary>
        /// Error and Fatal share red; any level outside the enum falls back to gray.
        /// </summary>
        protected ConsoleColor GetColor(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Verbose: return ConsoleColor.DarkGray;
                case LogEventLevel.Debug: return ConsoleColor.White;
                case LogEventLevel.Information: return ConsoleColor.Green;
                case LogEventLevel.Warning: return ConsoleColor.Yellow;
                case LogEventLevel.Error: return ConsoleColor.Red;
                case LogEventLevel.Fatal: return ConsoleColor.Red;
                default: return ConsoleColor.Gray;
            }
        }
    }
}
