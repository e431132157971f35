/*
 * Runs the export command end to end against a TrackerServer that listens on a named pipe used
 * only by this test class instance. Each test builds the command over a fresh data directory and
 * runs it on a worker thread while the server runs. It then checks the progress lines captured
 * from Output and the CSV file that was written. The server is always cancelled, and its
 * cancellation observed, before the test returns, so a failing command leaves no server behind.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common.Messaging;
using Mtc.Commands;
using Mtc.Commands.Export;
using TrackerStub;
using Xunit;

namespace Tests
{
    public class ExportTests
    {
        // Not the default pipe, so a stand-in started by hand can't answer these tests.
        private readonly string _pipeName = "export-tests-" + Guid.NewGuid().ToString("N");

        private ExportCommand CreateCommand(TestDataDirectory data) =>
            new ExportCommand(new MessageClient(_pipeName), new CommandExecutionContext(CancellationToken.None), data.Settings);

        /// <summary>
        /// The server starts before the command runs. Task.Run keeps the blocking Execute off the
        /// awaiting thread. The finally block cancels the server and requires its task to end in
        /// cancellation, so any other server fault fails the test.
        /// </summary>
        private async Task WithTrackerAsync(Action run)
        {
            using var cancellation = new CancellationTokenSource();
            var server = new TrackerServer(_pipeName).RunAsync(cancellation.Token);
            try
            {
                await Task.Run(run);
            }
            finally
            {
                cancellation.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => server);
            }
        }

        [Fact]
        public async Task Export_ThreeDays_WritesFileAndPrintsProgressTo100()
        {
            using var data = new TestDataDirectory();
            using var output = new CapturedOutput();
            var file = data.File("tags.csv");

            await WithTrackerAsync(() => CreateCommand(data).Execute(new[] { "ManicTime/Tags", file, "/fd:2017-1-30", "/td:2017-2-1" }));

            // Only the percentage lines reach Output. Both dates are inclusive, so three day rows
            // follow the header.
            Assert.Equal(new[] { "30%", "70%", "100%" }, output.Lines);
            Assert.Equal(new[]
            {
                "Timeline,Day,Start,End",
                "ManicTime/Tags,2017-01-30,2017-01-30 00:00:00,2017-01-31 00:00:00",
                "ManicTime/Tags,2017-01-31,2017-01-31 00:00:00,2017-02-01 00:00:00",
                "ManicTime/Tags,2017-02-01,2017-02-01 00:00:00,2017-02-02 00:00:00"
            }, File.ReadAllLines(file));
        }

        [Fact]
        public async Task Export_WithoutTrackerOrWithUnknownSchema_PrintsTheError()
        {
            using var data = new TestDataDirectory();
            using var output = new CapturedOutput();
            var file = data.File("out.csv");

            // No server listens on the pipe yet, so the connection fails and the message is
            // printed rather than thrown.
            CreateCommand(data).Execute(new[] { "ManicTime/Tags", file });
            Assert.Equal("Unable to establish connection with ManicTime Tracker. Export command requires ManicTime Tracker to be running.", output.Text);

            output.Lines.Clear();
            await WithTrackerAsync(() => CreateCommand(data).Execute(new[] { "Other/Schema", file }));
            Assert.StartsWith("Error exporting timeline: No local timeline with schema 'Other/Schema'.\nSee log", output.Text);
            // An unknown schema creates no output file at all.
            Assert.False(File.Exists(file));
        }
    }
}
