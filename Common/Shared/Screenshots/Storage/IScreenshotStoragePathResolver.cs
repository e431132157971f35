namespace Finkit.ManicTime.Shared.Screenshots.Storage
{
    public interface IScreenshotStoragePathResolver
    {
        /// <summary>
        /// The folder that holds all screenshots.
        /// </summary>
        string GetRootDirectory();
    }
}
