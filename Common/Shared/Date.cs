using System;

namespace Finkit.ManicTime.Shared
{
    /// <summary>
    /// A calendar day as a day number, counted from 0001-01-01, so that day + 1 is the next day.
    /// </summary>
    public struct Date
    {
        private readonly int _dayNumber;

        public Date(int dayNumber)
        {
            _dayNumber = dayNumber;
        }

        public Date(DateTime dateTime)
        {
            _dayNumber = (int)(dateTime.Date.Ticks / TimeSpan.TicksPerDay);
        }

        public DateTime ToDateTime() => new DateTime(_dayNumber * TimeSpan.TicksPerDay);

        public static explicit operator int(Date date) => date._dayNumber;

        public override string ToString() => ToDateTime().ToString("yyyy-MM-dd");
    }
}
