/*
 * Immutable holder for one directory path, kept exactly as given.
 */
namespace Finkit.ManicTime.Shared.Screenshots.Storage
{
    public class ScreenshotDirectory
    {
        public ScreenshotDirectory(string directory)
        {
            Directory = directory;
        }

        public string Directory { get; }
    }
}
