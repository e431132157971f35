using System.IO;

namespace Finkit.ManicTime.Shared.Screenshots.Storage
{
    /// <summary>
    /// Screenshots of a user and environment live in root\userId\environmentId; a part that is null
    /// is left out, so null, null is the root itself, this device's own directory.
    /// </summary>
    public class ScreenshotDirectoryBuilder
    {
        private readonly IScreenshotStoragePathResolver _pathResolver;

        public ScreenshotDirectoryBuilder(IScreenshotStoragePathResolver pathResolver)
        {
            _pathResolver = pathResolver;
        }

        public ScreenshotDirectory BuildDeviceLevelDirectory(int? userId, string environmentId)
        {
            return new ScreenshotDirectory(Path.Combine(_pathResolver.GetRootDirectory(), userId?.ToString() ?? "", environmentId ?? ""));
        }
    }
}
