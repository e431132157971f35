/*
 * Two wrappers that both return the local DateTime.Now.
 */
using System;

namespace Finkit.ManicTime.Shared
{
    public static class Clock
    {
        public static DateTime DateTimeNow() => DateTime.Now;

        public static DateTime Now() => DateTime.Now;
    }
}
