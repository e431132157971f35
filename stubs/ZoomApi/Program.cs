// Stands in for Zoom's web API (the meetings report that the Zoom plug-in reads): serves the
// meetings of a JSON file on a loopback address until the process is stopped.
using System;
using System.Threading;

namespace ZoomApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: ZoomApi <url prefix, e.g. http://127.0.0.1:5071/v2/> <access token> <meetings.json>");
                return 2;
            }

            using (var server = new ZoomApiServer(args[0], args[1], args[2]))
            {
                Console.WriteLine("Serving " + args[2] + " at " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
