/*
 * Parses the export command line into two positional values (timeline schema, file path) followed
 * by option switches, and exposes them as read-only properties. Problems are reported through
 * Error rather than by throwing. An unparsable date or unknown switch stops parsing at once. The
 * missing-value and date-pairing checks run only after every switch has been read.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DataExport;

namespace Mtc.Commands.Export {
    public class ExportCommandArguments {
        public string Error { get; }
        public string TimelineSchema { get; }
        public string FilePath { get; }
        public int? From { get; }
        public int? To { get; }
        public ExportType ExportType { get; }
        public string QueryText { get; }

        public ExportCommandArguments(string[] args) {
            // With fewer than two arguments both positional values stay null and Skip(2) yields
            // nothing, so the schema and file path checks below set the error.
            if (args.Length > 1) {
                TimelineSchema = args[0];
                FilePath = args[1];
            }

            // Switches are read in order, so a repeated switch keeps its last value.
            foreach (var arg in args.Skip(2)) {
                if (arg.StartsWith("/fd:")) {
                    // GetArgumentValue returns null for an empty value, which TryParseExact
                    // rejects, so "/fd:" alone is reported as an invalid date.
                    if (DateTime.TryParseExact(GetArgumentValue(arg), ExportCommand.InputDateFormat,
                        System.Globalization.DateTimeFormatInfo.CurrentInfo, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateTime)) {
                        From = (int)new Date(dateTime);
                    } else {
                        Error = "Invalid 'from date' parameter";
                        return;
                    }
                } else if (arg.StartsWith("/td:")) {
                    if (DateTime.TryParseExact(GetArgumentValue(arg), ExportCommand.InputDateFormat,
                        System.Globalization.DateTimeFormatInfo.CurrentInfo, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dateTime)) {
                        To = (int)new Date(dateTime);
                    } else {
                        Error = "Invalid 'to date' parameter";
                        return;
                    }
                } else if (arg.StartsWith("/q:")) {
                    QueryText = GetArgumentValue(arg);
                } else if (arg == "/excel") {
                    ExportType = ExportType.Excel;
                } else {
                    Error = "Invalid command argument: " + arg;
                    return;
                }
            }

            // Each later failing check overwrites Error, so only the last problem found is
            // reported.
            if (TimelineSchema == null) {
                Error = "Timeline schema not set";
            }
            if (FilePath == null) {
                Error = "File path not set";
            }
            // Dates must be given as a pair, but nothing checks that From comes before To.
            if (From != null || To != null) {
                if (From == null || To == null) {
                    Error = "When limiting export date, both 'from' and 'to' parameters have to be specified.";
                }
            }
        }

        /// <summary>
        /// Splits at the first colon only, so "/q:a:b" yields "a:b". Blank values become null.
        /// </summary>
        private static string GetArgumentValue(string arg) {
            var separatorIndex = arg.IndexOf(':');
            if (separatorIndex != -1) {
                var val = arg.Substring(separatorIndex + 1);
                if (val.Trim() != "") {
                    return val.Trim();
                }
            }
            return null;
        }
    }
}
