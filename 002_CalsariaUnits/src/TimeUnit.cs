using System;

namespace Calsaria.Units
{
    /// <summary>
    /// Values are bit flags ordered by size, so combinations such as Hour | Minute are possible.
    /// </summary>
    [Flags]
    public enum TimeUnit
    {
        /// <summary>
        /// UnitFactor counts 100-nanosecond ticks, e.g. 1 s is 10000000 and 1 day is 86400 *
        /// 10000000 = 864000000000.
        /// </summary>
        [TimeUnitAttribute("d", "", LocalizationKey = "Time_Day", UnitFactor = 864000000000L)]
        Day = 1 << 4,
        [TimeUnitAttribute("hr", "", LocalizationKey = "Time_Hour", UnitFactor = 36000000000L)]
        Hour = 1 << 3,
        [TimeUnitAttribute("min", "", LocalizationKey = "Time_Minute", UnitFactor = 600000000L)]
        Minute = 1 << 2,
        [TimeUnitAttribute("s", "", LocalizationKey = "Time_Second", UnitFactor = 10000000L)]
        Second = 1 << 1,
        [TimeUnitAttribute("ms", "", LocalizationKey = "Time_Millisecond", UnitFactor = 10000L)]
        Millisecond = 1 << 0
    }
}
