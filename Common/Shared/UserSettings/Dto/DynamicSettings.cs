using System;

namespace Finkit.ManicTime.Shared.UserSettings.Dto
{
    /// <summary>
    /// Settings that may change while the program runs; the day starts at midnight unless shifted.
    /// </summary>
    public class DynamicSettings
    {
        public TimeSpan DayStartShift { get; set; }
    }
}
