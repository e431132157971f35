// Stands in for Zoom's web API: GET <prefix>report/users/me/meetings?from=yyyy-MM-dd&to=yyyy-MM-dd
// answers the meetings of the file whose UTC start date lies in [from, to], page_size at a time
// with next_page_token, to a Bearer token equal to the one the server was started with; 401 to
// any other.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ZoomApi
{
    public sealed class ZoomApiServer : IDisposable
    {
        private const string MeetingsPath = "report/users/me/meetings";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefixPath;
        private readonly string _accessToken;
        private readonly JsonArray _meetings;

        /// <summary>
        /// The meetings file is a JSON array of meetings as the API gives them (topic, start_time,
        /// end_time, in UTC).
        /// </summary>
        public ZoomApiServer(string urlPrefix, string accessToken, string meetingsFile)
        {
            _meetings = JsonNode.Parse(File.ReadAllText(meetingsFile)).AsArray();
            _accessToken = accessToken;
            _prefixPath = new Uri(urlPrefix).AbsolutePath;
            _listener.Prefixes.Add(urlPrefix);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                var (status, body) = Answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (HttpStatusCode, string) Answer(HttpListenerRequest request)
        {
            if (request.HttpMethod != "GET" || request.Url.AbsolutePath != _prefixPath + MeetingsPath)
                return (HttpStatusCode.NotFound, Error(404, "Not found."));
            if (request.Headers["Authorization"] != "Bearer " + _accessToken)
                return (HttpStatusCode.Unauthorized, Error(124, "Invalid access token."));
            if (!DateTime.TryParseExact(request.QueryString["from"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                || !DateTime.TryParseExact(request.QueryString["to"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var to))
                return (HttpStatusCode.BadRequest, Error(300, "The from and to dates are required, as yyyy-MM-dd."));

            var pageSize = int.TryParse(request.QueryString["page_size"], out var size) && size > 0 ? Math.Min(size, 300) : 30;
            // In this stub, next_page_token is just the decimal count of meetings already
            // returned, and a token that doesn't parse starts again at the first page. Zoom's API
            // issues an opaque token instead.
            var skip = int.TryParse(request.QueryString["next_page_token"], out var token) ? token : 0;

            var inRange = _meetings
                .Where(m =>
                {
                    var startDate = DateTimeOffset.Parse((string)m["start_time"], CultureInfo.InvariantCulture).UtcDateTime.Date;
                    return startDate >= from && startDate <= to;
                })
                .ToList();
            var page = new JsonArray(inRange.Skip(skip).Take(pageSize).Select(m => m.DeepClone()).ToArray());
            var next = skip + pageSize < inRange.Count ? (skip + pageSize).ToString(CultureInfo.InvariantCulture) : "";

            var answer = new JsonObject
            {
                ["from"] = request.QueryString["from"],
                ["to"] = request.QueryString["to"],
                ["page_size"] = pageSize,
                ["total_records"] = inRange.Count,
                ["next_page_token"] = next,
                ["meetings"] = page,
            };
            return (HttpStatusCode.OK, answer.ToJsonString());
        }

        private static string Error(int code, string message) =>
            new JsonObject { ["code"] = code, ["message"] = message }.ToJsonString();

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
