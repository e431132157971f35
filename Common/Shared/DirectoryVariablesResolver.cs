using System;

namespace Finkit.ManicTime.Shared
{
    public static class DirectoryVariablesResolver
    {
        /// <summary>
        /// Expands environment variables, so "%TEMP%\backup" names the user's temp folder.
        /// </summary>
        public static string ResolveDirectoryVariables(string directory) => Environment.ExpandEnvironmentVariables(directory);
    }
}
