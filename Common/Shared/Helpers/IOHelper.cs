using System;
using System.IO;
using System.Threading;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        private const int RetryCount = 3;

        /// <summary>
        /// Runs the action, and again after a short pause when it fails with an IOException, up to
        /// three times in all; the last failure is rethrown.
        /// </summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < RetryCount)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}
