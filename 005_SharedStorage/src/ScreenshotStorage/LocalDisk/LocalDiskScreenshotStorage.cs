using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Screenshots.Storage;

namespace Shared.ScreenshotStorage.LocalDisk
{
	// PLACEHOLDER (issue 4)
	public class LocalDiskScreenshotStorageProvider : IScreenshotStorageProvider
	{
		public Task EstablishStorageEnvironmentAsync(object environment, CancellationToken cancellationToken) => throw new NotImplementedException();
		public Task DeleteDeviceLevelDirectoryAsync(int? userId, string environmentId, CancellationToken cancellationToken) => throw new NotImplementedException();
	}

	public class LocalDiskScreenshotStoragePathResolver : IScreenshotStoragePathResolver
	{
	}
}
