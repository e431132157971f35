using System.IO;

namespace Finkit.ManicTime.Common.Helpers
{
    /// <summary>
    /// A downloaded file is marked by its Zone.Identifier stream; removing the stream unblocks it.
    /// </summary>
    public static class FileHelper
    {
        private const string ZoneIdentifierStream = ":Zone.Identifier";

        public static bool IsBlocked(string path) => File.Exists(path + ZoneIdentifierStream);

        public static void Unblock(string path) => File.Delete(path + ZoneIdentifierStream);
    }
}
