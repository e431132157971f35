/*
 * Queues the action on the thread pool and ignores the state value the pool passes back.
 */
using System;
using System.Threading;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }
}
