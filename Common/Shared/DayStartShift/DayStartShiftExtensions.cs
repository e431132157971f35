using System;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Shared.DayStartShift
{
    public static class DayStartShiftExtensions
    {
        public static TimeSpan GetDayStartShiftAsTimeSpan(this GlobalAppSettingsSnapshot snapshot) => snapshot.DayStartShift;

        /// <summary>
        /// The local time at which the day of that day number starts, shifted by the day start.
        /// </summary>
        public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) =>
            new Date(date).ToDateTime() + dayStartShift;
    }
}
