using System.IO;

namespace Finkit.ManicTime.Shared
{
    public static class PathGenerator
    {
        /// <summary>
        /// Appends the suffix to the path, and a counter when that name is taken: "a.db" with
        /// ".Restore" gives "a.db.Restore", then "a.db.Restore1", "a.db.Restore2".
        /// </summary>
        public static string GetNextFreeFilePath(this string path, string suffix)
        {
            var candidate = path + suffix;
            for (var i = 1; File.Exists(candidate) || Directory.Exists(candidate); i++)
            {
                candidate = path + suffix + i;
            }

            return candidate;
        }
    }
}
