using Finkit.ManicTime.Shared.DataExport;

namespace Finkit.ManicTime.Common.Export.Messaging
{
    /// <summary>
    /// Asks the tracker to export a local timeline to a file. The dates are day numbers (see
    /// Date); both are null for no limit given.
    /// </summary>
    public class ExportActivityRequest
    {
        public ExportActivityRequest(string timelineSchema, string fileName, ExportType exportType, int? fromDate, int? toDate, bool orderAscending, string queryText, bool showOvernightInactivity, bool codeCleaning)
        {
            TimelineSchema = timelineSchema;
            FileName = fileName;
            ExportType = exportType;
            FromDate = fromDate;
            ToDate = toDate;
            OrderAscending = orderAscending;
            QueryText = queryText;
            ShowOvernightInactivity = showOvernightInactivity;
            CodeCleaning = codeCleaning;
        }

        public string TimelineSchema { get; }
        public string FileName { get; }
        public ExportType ExportType { get; }
        public int? FromDate { get; }
        public int? ToDate { get; }
        public bool OrderAscending { get; }
        public string QueryText { get; }
        public bool ShowOvernightInactivity { get; }
        public bool CodeCleaning { get; }
    }
}
