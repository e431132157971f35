// Stands in for the tracker's timeline export: writes the requested file, a header and one row per
// day of the requested range, and reports progress after each day.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Finkit.ManicTime.Common.Export.Messaging;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DataExport;

namespace TrackerStub
{
    public static class ActivityExporter
    {
        /// <summary>
        /// The local timelines that mtc export's help lists.
        /// </summary>
        private static readonly string[] Schemas =
        {
            "ManicTime/Tags",
            "ManicTime/ComputerUsage",
            "ManicTime/Applications",
            "ManicTime/Documents"
        };

        private static readonly string[] Header = { "Timeline", "Day", "Start", "End" };

        /// <summary>
        /// Without a date range the export covers today only. The query filter, overnight
        /// inactivity and code cleaning have nothing to act on here, as there are no activities.
        /// </summary>
        public static async Task ExportAsync(ExportActivityRequest request, Func<ExportActivityProgressResponse, Task> onProgress, CancellationToken cancellationToken)
        {
            if (!Schemas.Contains(request.TimelineSchema))
            {
                throw new ArgumentException($"No local timeline with schema '{request.TimelineSchema}'.");
            }

            var today = (int)new Date(DateTime.Today);
            var fromDate = request.FromDate ?? today;
            var toDate = request.ToDate ?? today;
            var days = Enumerable.Range(fromDate, Math.Max(0, toDate - fromDate + 1)).ToList();
            if (!request.OrderAscending)
            {
                days.Reverse();
            }

            using var file = File.Create(request.FileName);
            using var csv = new StreamWriter(file, new UTF8Encoding(false));
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Export");

            void WriteRow(int rowNumber, IReadOnlyList<string> cells)
            {
                if (request.ExportType == ExportType.Excel)
                {
                    for (var column = 0; column < cells.Count; column++)
                    {
                        sheet.Cell(rowNumber, column + 1).Value = cells[column];
                    }
                }
                else
                {
                    // The cells hold no commas or quotes: a listed schema and formatted dates.
                    csv.WriteLine(string.Join(",", cells));
                }
            }

            WriteRow(1, Header);
            for (var i = 0; i < days.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var day = days[i];
                WriteRow(i + 2, new[]
                {
                    request.TimelineSchema,
                    new Date(day).ToString(),
                    new Date(day).ToDateTime().ToString("yyyy-MM-dd HH:mm:ss"),
                    new Date(day + 1).ToDateTime().ToString("yyyy-MM-dd HH:mm:ss")
                });
                await onProgress(new ExportActivityProgressResponse { CurrentProgress = i + 1, MaximumProgress = days.Count });
            }

            if (request.ExportType == ExportType.Excel)
            {
                workbook.SaveAs(file);
            }
            else
            {
                csv.Flush();
            }
        }
    }
}
