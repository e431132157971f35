/*
 * Holds the identifiers for the source type and the timeline type, which share one value.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using Finkit.ManicTime.Shared.Client;

    public class ExchangeCalendarLoaderPluginConstants
    {
        public const string SourceTypeName = "ManicTime/ExchangeCalendar";
        public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
    }
}
