using System;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoringCase(this string value, string other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The first length characters, or the whole string when it is shorter.
        /// </summary>
        public static string Left(this string value, int length) =>
            value.Length <= length ? value : value.Substring(0, length);
    }
}
