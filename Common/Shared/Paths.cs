using System;
using System.IO;

namespace Finkit.ManicTime.Shared
{
    public static class Paths
    {
        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string ApplicationDir => AppContext.BaseDirectory;

        public static string GetRelativePath(string relativeTo, string path) => Path.GetRelativePath(relativeTo, path);
    }
}
