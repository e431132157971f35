/*
 * Manages screenshot folders on the local disk. The root folder comes from the path resolver, and
 * per-device folders come from the directory builder. Both operations run synchronously and return
 * completed tasks.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Screenshots.Storage;

namespace Shared.ScreenshotStorage.LocalDisk
{
	/// <summary>
	/// Screenshots kept as files under the screenshot root of this computer.
	/// </summary>
	public class LocalDiskScreenshotStorageProvider : IScreenshotStorageProvider
	{
		private readonly IScreenshotStoragePathResolver _pathResolver;
		private readonly ScreenshotDirectoryBuilder _directoryBuilder;

		public LocalDiskScreenshotStorageProvider(IScreenshotStoragePathResolver pathResolver, ScreenshotDirectoryBuilder directoryBuilder)
		{
			_pathResolver = pathResolver;
			_directoryBuilder = directoryBuilder;
		}

		public Task EstablishStorageEnvironmentAsync(object environment, CancellationToken cancellationToken)
		{
			// CreateDirectory also creates missing parent folders and does nothing when the folder
			// already exists.
			Directory.CreateDirectory(_pathResolver.GetRootDirectory());
			return Task.CompletedTask;
		}

		public Task DeleteDeviceLevelDirectoryAsync(int? userId, string environmentId, CancellationToken cancellationToken)
		{
			// The device-level folder for this user and environment is computed by the directory
			// builder.
			var directory = _directoryBuilder.BuildDeviceLevelDirectory(userId, environmentId).Directory;
			// A folder that is already gone is not an error.
			if (Directory.Exists(directory))
			{
				// The recursive delete removes every screenshot and subfolder under the device
				// folder.
				Directory.Delete(directory, true);
			}

			return Task.CompletedTask;
		}
	}
}
