using System;
using System.Collections.Generic;
using System.IO;
using Finkit.ManicTime.Common.UserSettings;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.UserSettings.Dto;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public static class GlobalAppSettingsInitializer
    {
        public static string DefaultDataDirectory() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ManicTime");

        /// <summary>
        /// The data directory is the one the settings file beside the program names, else the one
        /// the settings file in the main program's folder names, else the per-user default. The log
        /// goes to the logs directory, named after the application.
        /// </summary>
        public static void InitializeSettings(
            GlobalAppSettings globalAppSettings,
            IServiceLocator serviceLocator,
            DynamicSettings dynamicSettings,
            ManicTimeSettings manicTimeSettings,
            IEnumerable<string> args,
            string applicationName,
            Func<string> getManicTimeDir)
        {
            var dataDirectory = manicTimeSettings?.DataDirectory;
            if (dataDirectory == null)
            {
                var manicTimeDir = getManicTimeDir();
                dataDirectory = manicTimeDir == null ? null : ManicTimeSettings.Load(manicTimeDir).DataDirectory;
            }

            var snapshot = new GlobalAppSettingsSnapshot(dataDirectory, dynamicSettings.DayStartShift);
            Directory.CreateDirectory(snapshot.DataDir());
            globalAppSettings.Initialize(snapshot);

            ApplicationLog.Initialize(Path.Combine(snapshot.LogsDir(), applicationName + ".log"));
        }
    }
}
