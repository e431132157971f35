using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using ClientPlugins.Timelines.Zoom.Authentication;

namespace ClientPlugins.Timelines.Zoom
{
    /// <summary>
    /// Reads the user's meetings from Zoom's REST API, sending the global access token of
    /// ZoomCredentials. The API's base address is Zoom's unless the ZOOM_API_BASE_ADDRESS
    /// environment variable names another.
    /// </summary>
    public class ZoomService
    {
        public const string BaseAddressVariable = "ZOOM_API_BASE_ADDRESS";
        public const string DefaultBaseAddress = "https://api.zoom.us/v2/";

        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly ZoomCredentials _credentials;
        private readonly Uri _baseAddress;

        public ZoomService(ZoomCredentials credentials)
        {
            _credentials = credentials;
            var baseAddress = Environment.GetEnvironmentVariable(BaseAddressVariable);
            _baseAddress = new Uri(string.IsNullOrEmpty(baseAddress) ? DefaultBaseAddress : baseAddress.TrimEnd('/') + "/");
        }

        /// <summary>
        /// The meetings of every UTC day that the local range touches, page by page; the caller
        /// picks the ones it needs. A failed call throws ZoomApiException with the status and body.
        /// </summary>
        public List<ZoomMeeting> GetMeetings(DateTime fromLocalTime, DateTime toLocalTime)
        {
            var from = fromLocalTime.ToUniversalTime().ToString("yyyy-MM-dd");
            var to = toLocalTime.ToUniversalTime().ToString("yyyy-MM-dd");
            var meetings = new List<ZoomMeeting>();
            var nextPageToken = "";
            do
            {
                var uri = new Uri(_baseAddress,
                    $"report/users/me/meetings?from={from}&to={to}&page_size=300&next_page_token={Uri.EscapeDataString(nextPageToken)}");
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _credentials.AccessToken);
                    using (var response = HttpClient.Send(request))
                    {
                        var content = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                        if (!response.IsSuccessStatusCode)
                            throw new ZoomApiException(response.StatusCode, content);

                        var page = JsonSerializer.Deserialize<MeetingsPage>(content);
                        meetings.AddRange(page.Meetings ?? new List<ZoomMeeting>());
                        nextPageToken = page.NextPageToken;
                    }
                }
            }
            while (!string.IsNullOrEmpty(nextPageToken));

            return meetings;
        }

        private class MeetingsPage
        {
            [JsonPropertyName("next_page_token")]
            public string NextPageToken { get; set; }

            [JsonPropertyName("meetings")]
            public List<ZoomMeeting> Meetings { get; set; }
        }
    }
}
