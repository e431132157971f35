/*
 * Runs ZoomActivityFetcher and ZoomDayViewLoader against a ZoomApiServer on a loopback port that
 * serves fixed 30-minute meetings. Each test opens a ZoomApiStandIn in a using block, which writes
 * the meetings to a temp file, starts the server and points ZoomService at it through an
 * environment variable. The test then builds a timeline and a fetcher or loader. The search test
 * checks day-start shifting and ordering, and the load test checks per-timeline callbacks and
 * errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using ClientPlugins.Timelines.Zoom;
using ClientPlugins.Timelines.Zoom.Authentication;
using CyveTor.Client.Timelines;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Client;
using Xunit;
using ZoomApi;

namespace Tests
{
    public class ZoomTests
    {
        /// <summary>
        /// Given to the server in ZoomApiStandIn; the load test shows a timeline with a different
        /// token getting an Unauthorized error.
        /// </summary>
        private const string Token = "good-token";
        private static readonly DateTime Day0 = new DateTime(2026, 3, 2);

        [Fact]
        public void Search_GivesEachShiftedDaysMeetingsNewestDayFirst()
        {
            // The day starts at 04:00: a meeting at 02:00 belongs to the day before, one at
            // 04:00 to its own day only.
            using (new ZoomApiStandIn(
                ("Early", Day0.AddHours(3)),
                ("Standup", Day0.AddHours(10)),
                ("Review", Day0.AddHours(14)),
                ("Late call", Day0.AddDays(1).AddHours(2)),
                ("Standup", Day0.AddDays(1).AddHours(4)),
                ("Standup", Day0.AddDays(2).AddHours(9)),
                ("Outside", Day0.AddDays(3).AddHours(5))))
            {
                var settings = new GlobalAppSettings();
                settings.Initialize(new GlobalAppSettingsSnapshot(null, TimeSpan.FromHours(4)));
                var timeline = NewTimeline(Token);
                var day0 = (int)new Date(Day0);

                // With the 04:00 start, day0 runs from Day0 04:00 to Day0+1 04:00. So Early at
                // 03:00 falls on the day before and is dropped, and Late call at 02:00 the next
                // day stays on day0. Outside on Day0+3 lies past the last day, day0 + 2, which is
                // itself included.
                var activities = NewFetcher(settings).Enumerate(timeline, day0, day0 + 2, "", false).ToList();

                // Days come newest first while meetings within a day stay in start order, so
                // Day0's Standup, Review and Late call end the list.
                Assert.Equal(new[]
                {
                    ("Standup", Day0.AddDays(2).AddHours(9)),
                    ("Standup", Day0.AddDays(1).AddHours(4)),
                    ("Standup", Day0.AddHours(10)),
                    ("Review", Day0.AddHours(14)),
                    ("Late call", Day0.AddDays(1).AddHours(2)),
                }, activities.Select(a => (a.DisplayName, a.StartLocalTime)));
                Assert.All(activities, a =>
                {
                    Assert.Same(timeline, a.Timeline);
                    // Each meeting was served as 30 minutes long, so each activity ends 30 minutes
                    // after it starts.
                    Assert.Equal(a.StartLocalTime.AddMinutes(30), a.EndLocalTime);
                    Assert.Equal(a.DisplayName, a.Group.DisplayName);
                });
            }
        }

        [Fact]
        public void DayViewLoad_ReportsWrongTokenTimelineWithItsErrorAndLoadsTheOther()
        {
            using (new ZoomApiStandIn(
                ("Standup", Day0.AddHours(9)),
                ("Review", Day0.AddHours(11)),
                ("Standup", Day0.AddHours(15)),
                ("Tomorrow", Day0.AddDays(1).AddHours(9))))
            {
                var wrong = NewTimeline("expired-token");
                var good = NewTimeline(Token);
                var calls = new List<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)>();
                // The loader calls back once per timeline, so two signals mean both have reported;
                // the lock keeps concurrent callbacks from clashing on the list.
                var done = new CountdownEvent(2);

                NewLoader().BeginLoad(
                    new Dictionary<Timeline, object> { [wrong] = null, [good] = null },
                    Day0,
                    Day0.AddDays(1),
                    (results, error) =>
                    {
                        lock (calls) calls.Add((results, error));
                        done.Signal();
                    });
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));

                // The failing timeline gets its own callback holding only itself with a null
                // result, and its error carries both the status and the server's message.
                var failed = Assert.Single(calls, c => c.Results.ContainsKey(wrong));
                Assert.Null(Assert.Single(failed.Results).Value);
                var error = Assert.IsType<ZoomApiException>(failed.Error);
                Assert.Contains("Unauthorized", error.Message);
                Assert.Contains("Invalid access token", error.Message);

                var loaded = Assert.Single(calls, c => c.Results.ContainsKey(good));
                Assert.Null(loaded.Error);
                // The range Day0 to Day0+1 keeps the three Day0 meetings and drops Tomorrow; both
                // Standup meetings share one group while Review gets another.
                var activities = Assert.Single(loaded.Results).Value.Activities.ToList();
                Assert.Equal(new[] { "Standup", "Review", "Standup" }, activities.Select(a => a.DisplayName));
                Assert.Same(activities[0].Group, activities[2].Group);
                Assert.NotSame(activities[0].Group, activities[1].Group);
            }
        }

        private static ZoomTimeline NewTimeline(string accessToken) =>
            new ZoomTimeline(new TimelineType("Zoom"), "Zoom", "Zoom", t => "Zoom") { AccessToken = accessToken };

        private static ZoomActivityFetcher NewFetcher(GlobalAppSettings settings) =>
            new ZoomActivityFetcher(new TimelineEntityFactory(), new ZoomService(new ZoomCredentials()), settings, new ZoomCredentials());

        private static ZoomDayViewLoader NewLoader() =>
            new ZoomDayViewLoader(new TimelineEntityFactory(), new ZoomService(new ZoomCredentials()), new GlobalAppSettings(), new ZoomCredentials());

        /// <summary>
        /// The stand-in API on a free loopback port, serving 30-minute meetings, with ZoomService's
        /// base-address setting pointed at it while alive.
        /// </summary>
        private sealed class ZoomApiStandIn : IDisposable
        {
            private readonly string _meetingsFile = Path.GetTempFileName();
            private readonly ZoomApiServer _server;

            public ZoomApiStandIn(params (string Topic, DateTime StartLocal)[] meetings)
            {
                // Each meeting becomes an object with topic, start_time and end_time, the times as
                // UTC strings ending in Z and the end 30 minutes after the start.
                File.WriteAllText(_meetingsFile, JsonSerializer.Serialize(meetings.Select(m => new Dictionary<string, string>
                {
                    ["topic"] = m.Topic,
                    ["start_time"] = m.StartLocal.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    ["end_time"] = m.StartLocal.AddMinutes(30).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                })));
                // Binding port 0 lets the system pick a free loopback port, which is read and
                // released so the server can listen on it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var address = $"http://127.0.0.1:{port}/v2/";
                _server = new ZoomApiServer(address, Token, _meetingsFile);
                // Set once the server exists, so ZoomService calls made inside the using block
                // reach this address.
                Environment.SetEnvironmentVariable(ZoomService.BaseAddressVariable, address);
            }

            public void Dispose()
            {
                // Cleared first so nothing later in the process keeps pointing at the closed
                // server; then the server stops and the temp file is deleted.
                Environment.SetEnvironmentVariable(ZoomService.BaseAddressVariable, null);
                _server.Dispose();
                File.Delete(_meetingsFile);
            }
        }
    }
}
