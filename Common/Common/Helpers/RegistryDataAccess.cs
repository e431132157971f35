using System;
using Microsoft.Win32;

namespace Finkit.ManicTime.Common.Helpers
{
    public class RegistryDataAccess
    {
        /// <summary>
        /// The folder of the installed main program, as its setup wrote it into the registry;
        /// null where there is no registry or no such value.
        /// </summary>
        public string GetManicTimeDir()
        {
            if (!OperatingSystem.IsWindows()) return null;

            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Finkit\ManicTime"))
            {
                return key?.GetValue("InstallDir") as string;
            }
        }
    }
}
