using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared.Screenshots.Storage
{
    public interface IScreenshotStorageProvider
    {
        /// <summary>
        /// Makes sure the screenshot root exists.
        /// </summary>
        Task EstablishStorageEnvironmentAsync(object environment, CancellationToken cancellationToken);

        /// <summary>
        /// Removes the device-level directory of the user and environment with everything in it;
        /// null, null is this device's own directory.
        /// </summary>
        Task DeleteDeviceLevelDirectoryAsync(int? userId, string environmentId, CancellationToken cancellationToken);
    }
}
