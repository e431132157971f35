using Finkit.ManicTime.Shared.DataExport;

namespace Finkit.ManicTime.Common.Export.Messaging
{
    // PLACEHOLDER (issue 6)
    public class ExportActivityRequest
    {
        public ExportActivityRequest(string timelineSchema, string fileName, ExportType exportType, int? fromDate, int? toDate, bool orderAscending, string queryText, bool showOvernightInactivity, bool codeCleaning)
        {
        }
    }

    public class ExportActivityProgressResponse
    {
        public int CurrentProgress { get; set; }
        public int MaximumProgress { get; set; }
    }
}
