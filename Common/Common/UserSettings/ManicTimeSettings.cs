using System;
using System.IO;
using Newtonsoft.Json;

namespace Finkit.ManicTime.Common.UserSettings
{
    /// <summary>
    /// The optional settings file of an installation, which may name another data directory.
    /// </summary>
    public class ManicTimeSettings
    {
        public const string FileName = "ManicTimeSettings.json";

        public string DataDirectory { get; set; }

        /// <summary>
        /// Reads the file beside the program; no file gives empty settings.
        /// </summary>
        public static ManicTimeSettings Load() => Load(AppContext.BaseDirectory);

        public static ManicTimeSettings Load(string directory)
        {
            var path = Path.Combine(directory, FileName);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<ManicTimeSettings>(File.ReadAllText(path)) ?? new ManicTimeSettings()
                : new ManicTimeSettings();
        }
    }
}
