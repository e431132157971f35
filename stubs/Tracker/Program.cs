// Stands in for the tracker, the product's main application: serves the message pipe that mtc
// export connects to, until Ctrl+C.
using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common.Messaging;

namespace TrackerStub
{
    public static class Program
    {
        public static async Task Main()
        {
            using var cancellation = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                cancellation.Cancel();
            };
            Console.WriteLine($"Tracker stand-in listening on pipe '{MessageClient.PipeName}'; Ctrl+C stops it.");
            try
            {
                await new TrackerServer(MessageClient.PipeName).RunAsync(cancellation.Token);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
