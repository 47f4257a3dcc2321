/*
 * Lists time units as single-bit flags, with higher bits for larger units. Each unit is tagged
 * with a symbol, a localization key and a UnitFactor counted in TimeSpan ticks.
 */
using System;

namespace Calsaria.Units
{
    [Flags]
    public enum TimeUnit
    {
        /// <summary>
        /// UnitFactor counts 100-nanosecond ticks, as TimeSpan does.
        /// </summary>
        [TimeUnitAttribute("d", "", LocalizationKey = "Time_Day", UnitFactor = TimeSpan.TicksPerDay)]
        Day = 1 << 4,
        /// <summary>
        /// TicksPerHour is 3600 s × 10,000,000 ticks/s = 36,000,000,000.
        /// </summary>
        [TimeUnitAttribute("hr", "", LocalizationKey = "Time_Hour", UnitFactor = TimeSpan.TicksPerHour)]
        Hour = 1 << 3,
        /// <summary>
        /// With distinct bits, Hour | Minute gives 8 | 4 = 12.
        /// </summary>
        [TimeUnitAttribute("min", "", LocalizationKey = "Time_Minute", UnitFactor = TimeSpan.TicksPerMinute)]
        Minute = 1 << 2,
        [TimeUnitAttribute("s", "", LocalizationKey = "Time_Second", UnitFactor = TimeSpan.TicksPerSecond)]
        Second = 1 << 1,
        [TimeUnitAttribute("ms", "", LocalizationKey = "Time_Millisecond", UnitFactor = TimeSpan.TicksPerMillisecond)]
        Millisecond = 1 << 0
    }
}
