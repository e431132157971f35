namespace Finkit.ManicTime.Shared.Screenshots.Storage.Store
{
    /// <summary>
    /// Registered by MtcModule; no command resolves it, so it has no members here.
    /// </summary>
    public class ScreenshotStoragePathResolver
    {
    }
}
