namespace Finkit.ManicTime.Common.Core
{
    /// <summary>
    /// The topics of the online help that the client's pages open.
    /// </summary>
    public static class WebTopics
    {
        public const string HelpAddOutlookTimeline = "add-outlook-timeline";
    }
}
