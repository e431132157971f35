/*
 * Runs the export command: it parses the arguments, connects to the tracker over the message
 * client, sends one export request and prints percentage progress as responses stream back.
 * Execute is the blocking entry point and waits on ExecuteAsync. ExecuteAsync reports argument,
 * connection and export failures to the output and the application log instead of throwing. Only
 * cancellation through the supplied token escapes. The client is disconnected at the end whenever
 * it is still connected, whichever way the export ended.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common.Export.Messaging;
using Finkit.ManicTime.Common.Messaging;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DataExport;
using Finkit.ManicTime.Shared.Logging;

namespace Mtc.Commands.Export {
    public class ExportCommand : ICommand {
        /// <summary>
        /// Exact parse pattern for the /fd: and /td: values. "M" and "d" take one or two digits, so
        /// both 2017-1-1 and 2017-01-01 parse.
        /// </summary>
        public const string InputDateFormat = "yyyy-M-d";

        public string Info {
            get { return "Exports timeline activities"; }
        }

        public bool CanCancel {
            get { return true; }
        }

        private readonly MessageClient _messageClient;
        private readonly CommandExecutionContext _executionContext;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExportCommand(MessageClient messageClient, CommandExecutionContext executionContext, GlobalAppSettings globalAppSettings) {
            _messageClient = messageClient;
            _executionContext = executionContext;
            _globalAppSettings = globalAppSettings;
        }

        public void Help() {
            Output.WriteLine(Info);
            Output.WriteLine();
            Output.WriteLine("Usage: mtc export <timeline schema> <file path> [/fd:<from date>] [/td:<to date>]");
            Output.WriteLine("                                                [/excel] [/q:<query filter>]");
            Output.WriteLine();
            Output.WriteLine("  <timeline schema>        Schema of local timeline to export");
            Output.WriteLine("                           Available schemas:");
            Output.WriteLine("                           ManicTime/Tags");
            Output.WriteLine("                           ManicTime/ComputerUsage");
            Output.WriteLine("                           ManicTime/Applications");
            Output.WriteLine("                           ManicTime/Documents");
            Output.WriteLine("  <file path>              Full path with file name");
            Output.WriteLine("  /fd:<from date>          From date (yyyy-mm-dd)");
            Output.WriteLine("  /td:<to date>            To date (yyyy-mm-dd)");
            Output.WriteLine("  /excel                   Export data to MS Excel file ");
            Output.WriteLine("                           (default is Comma-separated values(CSV) file)");
            Output.WriteLine("  /q:<query filter>        Filter");
            Output.WriteLine();
            Output.WriteLine(
                @"Example: mtc export ManicTime/Tags C:\path\filename.csv /fd:2017-1-1 /td:2017-1-31");
        }

        /// <summary>
        /// Blocks on ExecuteAsync using the execution context's token, so all the work runs through
        /// the async path.
        /// </summary>
        public CommandResult Execute(string[] args) {
            try {
                return ExecuteAsync(args, _executionContext.CancellationToken).Result;
            } catch (AggregateException e) {
                // If the flattened inner exception is a cancellation, it is rethrown unwrapped so
                // callers see an OperationCanceledException rather than an AggregateException. Any
                // other failure rethrows the aggregate itself.
                var innerException = e.Flatten().InnerException;
                if (innerException is OperationCanceledException) {
                    throw innerException;
                }
                throw;
            }
        }

        public async Task<CommandResult> ExecuteAsync(string[] args, CancellationToken cancellationToken) {
            // The snapshot is taken before anything can fail, so the error messages below can
            // point to the logs directory.
            var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
            var arguments = new ExportCommandArguments(args);

            // A parse error is printed and the command ends without connecting to the tracker.
            if (!string.IsNullOrEmpty(arguments.Error)) {
                Output.WriteLine(arguments.Error);
                return new CommandResult(null, waitForCloseButton: true);
            }

            try {
                try {
                    // Allows only one second to connect. A timeout returns early, but the finally
                    // block below still runs its IsConnected check.
                    await _messageClient.ConnectAsync(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
                } catch (TimeoutException) {
                    Output.WriteLine("Unable to establish connection with ManicTime Tracker. Export command requires ManicTime Tracker to be running.");
                    return new CommandResult(null, waitForCloseButton: true);
                }

                await ExportAsync(
                    arguments.TimelineSchema,
                    arguments.FilePath,
                    arguments.From,
                    arguments.To,
                    arguments.ExportType,
                    orderAscending: true,
                    queryText: arguments.QueryText,
                    showOvernightInactivity: false,
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            } catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken) {
                // Only cancellation caused by this call's own token propagates. An
                // OperationCanceledException carrying another token falls through to the general
                // handler and is printed as an export error.
                throw;
            } catch (MessageHandlerException exception) {
                ApplicationLog.WriteError(exception);
                Output.WriteLine(
                    $"Error exporting timeline: {exception.ExceptionInfo.Message}\nSee log for more details:\n{globalAppSettingsSnapshot.LogsDir()}");
            } catch (Exception exception) {
                ApplicationLog.WriteError(exception);
                Output.WriteLine(
                    $"Error exporting timeline: {exception.Message}\nSee log for more details:\n{globalAppSettingsSnapshot.LogsDir()}");
            } finally {
                if (_messageClient.IsConnected) {
                    // Disconnects with CancellationToken.None so cleanup still runs after the
                    // caller's token has been cancelled.
                    await _messageClient.DisconnectAsync(CancellationToken.None).ConfigureAwait(false);
                }
            }

            return new CommandResult(null, waitForCloseButton: true);
        }

        private async Task ExportAsync(string timelineSchema, string fileName, int? fromDate, int? toDate, ExportType type, bool orderAscending, string queryText, bool showOvernightInactivity, CancellationToken cancellationToken) {
            // Starts at -1 so the first computed percentage is always printed.
            var lastReportedProgress = -1;

            void ReportProgress(int currentProgress, int maximumProgress) {
                // Rounds the ratio to one decimal before scaling, so progress moves in steps of
                // 10. For example, 37 of 100 gives 0.37, which rounds to 0.4 and prints 40%.
                var progress = (int)(Math.Round((double)currentProgress / maximumProgress, 1) * 100);
                if (progress != lastReportedProgress) {
                    // The assignment inside the interpolation records the value being printed, so
                    // repeated identical percentages are suppressed.
                    Output.WriteLine($"{lastReportedProgress = progress}%");
                }
            }

            // The request fixes ascending order, no overnight inactivity and codeCleaning off.
            // Each progress response streamed back is passed to the callback.
            await _messageClient.EnumerateAsync<ExportActivityProgressResponse>(
                    new ExportActivityRequest(
                        timelineSchema,
                        fileName,
                        type,
                        fromDate,
                        toDate,
                        orderAscending,
                        queryText,
                        showOvernightInactivity: showOvernightInactivity,
                        codeCleaning: false),
                    (progressResponse, ct) => {
                        ReportProgress(progressResponse.CurrentProgress, progressResponse.MaximumProgress);
                        return Task.FromResult(true);
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            // Forces a final 100% line once enumeration completes. It prints nothing if 100% was
            // already the last value reported.
            ReportProgress(100, 100);
        }
    }
}
