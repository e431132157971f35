// Does the client's part for the Zoom plug-in: builds its classes with the client's module, then
// runs a search over three days and a day-view load of one day against the API that
// ZOOM_API_BASE_ADDRESS names, and prints the activities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using ClientPlugins.Timelines.Zoom;
using ClientPlugins.Timelines.Zoom.Authentication;
using CyveTor.Client;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace ZoomExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The only argument is the Zoom access token; any other count prints the usage and
            // exits with code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ZoomExample <access token>");
                return 2;
            }

            // SingleInstance makes the fetcher and the day-view loader resolved below share one
            // ZoomCredentials and one ZoomService.
            var builder = new ContainerBuilder();
            builder.RegisterModule<ManicTimeClientModule>();
            builder.RegisterInstance(new GlobalAppSettings());
            builder.RegisterType<ZoomCredentials>().SingleInstance();
            builder.RegisterType<ZoomService>().SingleInstance();
            builder.RegisterType<ZoomActivityFetcher>();
            builder.RegisterType<ZoomDayViewLoader>();
            var container = builder.Build();

            var timelineFactory = container.Resolve<CyveTor.Client.Timelines.TimelineFactory>();
            // The timeline type has to be registered under the name "Zoom" before Create can be
            // asked for it by that name.
            timelineFactory.Register<ZoomTimeline>("Zoom");
            var timeline = (ZoomTimeline)timelineFactory.Create("Zoom", "Zoom");
            timeline.AccessToken = args[0];

            // Casting a Date to int gives a day number, so firstDay + 2 is two days later and the
            // search spans three days.
            var firstDay = (int)new Date(new DateTime(2026, 3, 2));
            Console.WriteLine("Search, 2026-03-02 to 2026-03-04, newest day first:");
            foreach (var activity in container.Resolve<ZoomActivityFetcher>().Enumerate(timeline, firstDay, firstDay + 2, "", false))
                Print(activity);

            Console.WriteLine("Day view, 2026-03-03:");
            // BeginLoad reports through its callback, so this event keeps Main from returning
            // until the callback has printed its results.
            var done = new ManualResetEventSlim();
            container.Resolve<ZoomDayViewLoader>().BeginLoad(
                new Dictionary<Timeline, object?> { [timeline] = null },
                new DateTime(2026, 3, 3),
                new DateTime(2026, 3, 4),
                (results, error) =>
                {
                    if (error != null)
                        Console.WriteLine("  error: " + error.Message);
                    // Activities still print after an error, and null entries in the results are
                    // skipped.
                    foreach (var activity in results.Values.Where(r => r != null).SelectMany(r => r.Activities))
                        Print(activity);
                    done.Set();
                });
            done.Wait();
            return 0;
        }

        /// <summary>
        /// The end shows only the time of day, because an activity is taken to end on the day it
        /// starts.
        /// </summary>
        private static void Print(Activity activity) =>
            Console.WriteLine($"  {activity.StartLocalTime:yyyy-MM-dd HH:mm}-{activity.EndLocalTime:HH:mm}  {activity.DisplayName} (group {activity.Group.DisplayName})");
    }
}
