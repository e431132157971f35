/*
 * Resolves the screenshot root to the Screenshots folder inside the data directory. The settings
 * snapshot is read on every call, so the root follows a changed data directory. Only the path is
 * built, and nothing is created.
 */
using System.IO;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Screenshots.Storage;

namespace Shared.ScreenshotStorage.LocalDisk
{
	/// <summary>
	/// The screenshot root is Screenshots in the data directory.
	/// </summary>
	public class LocalDiskScreenshotStoragePathResolver : IScreenshotStoragePathResolver
	{
		private readonly GlobalAppSettings _globalAppSettings;

		public LocalDiskScreenshotStoragePathResolver(GlobalAppSettings globalAppSettings)
		{
			_globalAppSettings = globalAppSettings;
		}

		public string GetRootDirectory() => Path.Combine(_globalAppSettings.GetSnapshot().DataDir(), "Screenshots");
	}
}
