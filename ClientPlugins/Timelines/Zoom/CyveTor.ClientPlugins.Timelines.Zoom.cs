/*
 * Loads Zoom data into ManicTime timelines through two entry points, and both hand the actual
 * fetch to ZoomImporter.GetEvents. ZoomActivityFetcher enumerates a range of days one day at a
 * time, starting with the newest. ZoomDayViewLoader loads one local time window on a worker thread
 * and reports each timeline to a callback. Both cast the timeline to ZoomTimeline, copy its access
 * token into the shared ZoomCredentials when one is present, and pass factories so the importer
 * creates groups and activities bound to that timeline. ZoomApiException puts an HTTP status code
 * and response body into its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.Zoom
{
    public class ZoomActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory
            _timelineEntityFactory; // new activities and groups can be created using the factory

        private readonly Authentication.ZoomCredentials _credentials;
        private readonly ZoomService _zoomService;
        private readonly GlobalAppSettings _globalAppSettings;

        public ZoomActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            ZoomService zoomService,
            GlobalAppSettings globalAppSettings,
            Authentication.ZoomCredentials credentials)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _zoomService = zoomService;
            _globalAppSettings = globalAppSettings;
            _credentials = credentials;
        }

        /// <summary>
        /// Runs lazily because of yield, so each day is fetched only when the caller reaches it.
        /// For example, startDate 3 and endDate 5 fetch day 5, then 4, then 3. Each window runs
        /// from that day's shifted start to the next day's shifted start. If startDate is greater
        /// than endDate, nothing is yielded.
        /// </summary>
        public IEnumerable<Activity> Enumerate(
            Timeline timeline,
            int startDate,
            int endDate,
            string query,
            bool matchAdditionalData)
        {
            // Read once per enumeration, so every day in the range uses the same day start shift.
            var dayStartShiftTimeSpan = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();

            // iterate through dates inclusively
            for (var date = endDate; date >= startDate; date--)
            {
                // A timeline of any other type throws InvalidCastException on the first day,
                // before anything is yielded.
                var zoomTimeline = (ZoomTimeline)timeline;

                if (zoomTimeline.AccessToken != null)
                {
                    // Only timelines that carry a token update the shared credentials. Otherwise
                    // this code leaves the credentials object untouched.
                    _credentials.SetGlobalCredentialsFromTimelineOptions(zoomTimeline);
                }

                var fetchedActivities = ZoomImporter.GetEvents(
                    zoomTimeline,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    date.AsStartDateTime(dayStartShiftTimeSpan),
                    (date + 1).AsStartDateTime(dayStartShiftTimeSpan),
                    _zoomService,
                    dayStartShiftTimeSpan);

                foreach (var activity in fetchedActivities)
                {
                    yield return activity;
                }
            }
        }
    }

    public class ZoomApiException : Exception
    {
        public ZoomApiException()
        {
        }

        /// <summary>
        /// The null-conditional allows a null ex. The base class then receives a null message and a
        /// null inner exception.
        /// </summary>
        public ZoomApiException(Exception ex)
            : base(ex?.Message, ex)
        {
        }

        public ZoomApiException(HttpStatusCode statusCode, string? responseContent)
            : base(ErrorMessage(statusCode, responseContent))
        {
        }

        public ZoomApiException(HttpStatusCode statusCode, string? responseContent, Exception innerException)
            : base(ErrorMessage(statusCode, responseContent), innerException)
        {
        }

        private static string ErrorMessage(HttpStatusCode statusCode, string? responseContent)
        {
            // Interpolating the enum gives its name. For example, NotFound with null content gives
            // "Api Error - Status Code NotFound. Content: ".
            return $"Api Error - Status Code {statusCode}. Content: {responseContent}";
        }
    }

    public class ZoomDayViewLoader : IDayViewLoader
    {
        readonly ITimelineEntityFactory _timelineEntityFactory;
        readonly ZoomService _zoomService;
        private readonly GlobalAppSettings _globalAppSettings;
        readonly Authentication.ZoomCredentials _credentials;

        public ZoomDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            ZoomService zoomService,
            GlobalAppSettings globalAppSettings,
            Authentication.ZoomCredentials credentials
            )
        {
            _timelineEntityFactory = timelineEntityFactory;
            _zoomService = zoomService;
            _globalAppSettings = globalAppSettings;
            this._credentials = credentials;
        }

        public void BeginLoad(
            Dictionary<Timeline, object?> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult?>, Exception?> onLoadComplete)
        {
            // onLoadComplete is called from the worker, not the caller's thread. It runs once per
            // timeline, each time with a one-entry dictionary.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // The per-timeline try reports the failing timeline with a null result and
                        // its exception, then lets the loop go on to the remaining timelines.
                        try
                        {
                            var zoomTimeline = (ZoomTimeline)timeline;

                            if (zoomTimeline.AccessToken != null)
                            {
                                _credentials.SetGlobalCredentialsFromTimelineOptions(zoomTimeline);
                            }

                            // Unlike Enumerate, this uses the caller's window as given rather than
                            // splitting it into shifted days. The shift is only passed through to
                            // the importer.
                            var events = ZoomImporter.GetEvents(
                                zoomTimeline,
                                () => _timelineEntityFactory.Create<Group>(timeline),
                                () => _timelineEntityFactory.Create<Activity>(timeline),
                                fromLocalTime,
                                toLocalTime,
                                _zoomService,
                                _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan());
                            // No folders are supplied, so the result holds only the imported
                            // events.
                            onLoadComplete(new[] { timeline }
                                .ToDictionary(t => t, t => new DayViewLoadResult(events, new Folder[0], null)), null);
                        }
                        catch (Exception ex)
                        {
                            ApplicationLog.WriteError(ex);
                            // If this callback throws, the outer catch below handles it.
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult?)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // Reports every timeline as null with the exception, including any timelines
                    // the loop had already reported.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult?)null),
                        ex);
                }
            });
        }
    }
}
