namespace Finkit.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// The settings of this application: its start arguments over the global settings.
    /// </summary>
    public class ApplicationSettings
    {
        public ApplicationSettings(StartupArguments startupArguments, GlobalAppSettings globalAppSettings)
        {
            StartupArguments = startupArguments;
            GlobalAppSettings = globalAppSettings;
        }

        public StartupArguments StartupArguments { get; }

        public GlobalAppSettings GlobalAppSettings { get; }
    }
}
