/*
 * A SystemInfo subclass that adds nothing and passes the start time and arguments straight to the
 * base constructor.
 */
using System;
using Finkit.ManicTime.Shared.SystemInformation;

namespace Finkit.ManicTime.Common.SystemInformation
{
    public class WindowsSystemInfo : SystemInfo
    {
        public WindowsSystemInfo(DateTimeOffset startTime, string[] arguments)
            : base(startTime, arguments)
        {
        }
    }
}
