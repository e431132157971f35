using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared.Screenshots.Storage
{
    // PLACEHOLDER (issue 4)
    public interface IScreenshotStorageProvider
    {
        Task EstablishStorageEnvironmentAsync(object environment, CancellationToken cancellationToken);
        Task DeleteDeviceLevelDirectoryAsync(int? userId, string environmentId, CancellationToken cancellationToken);
    }

    public interface IScreenshotStoragePathResolver
    {
    }

    public class ScreenshotDirectoryBuilder
    {
        public ScreenshotDirectory BuildDeviceLevelDirectory(int? userId, string environmentId) => null;
    }

    public class ScreenshotDirectory
    {
        public string Directory { get; set; }
    }
}

namespace Finkit.ManicTime.Shared.Screenshots.Storage.Store
{
    public class ScreenshotStore
    {
    }

    public class ScreenshotStoragePathResolver
    {
    }
}
