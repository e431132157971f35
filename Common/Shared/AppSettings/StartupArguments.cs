/*
 * Copies the given arguments into an array once, so later changes to the source sequence don't
 * show through Arguments.
 */
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class StartupArguments
    {
        public StartupArguments(IEnumerable<string> arguments)
        {
            Arguments = arguments.ToArray();
        }

        public string[] Arguments { get; }
    }
}
