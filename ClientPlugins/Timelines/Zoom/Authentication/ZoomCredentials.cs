namespace ClientPlugins.Timelines.Zoom.Authentication
{
    /// <summary>
    /// The access token that every ZoomService request sends. It is global: setting it from one
    /// timeline applies to all requests that follow, whichever instance set it.
    /// </summary>
    public class ZoomCredentials
    {
        private static volatile string _accessToken;

        public string AccessToken => _accessToken;

        public void SetGlobalCredentialsFromTimelineOptions(ZoomTimeline timeline)
        {
            _accessToken = timeline.AccessToken;
        }
    }
}
