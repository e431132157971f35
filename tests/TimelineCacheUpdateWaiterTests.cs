/*
 * Checks that TimelineCacheUpdateWaiter, fed a Subject of TimelineCacheUpdated, gives out a task
 * per wait that completes on the next update, is renewed only by Reset, and stops listening once
 * disposed.
 */
using System.Reactive.Subjects;
using Shared.Storage.Reporting;
using Shared.Storage.Timelines.Caching;
using Xunit;

namespace Tests
{
    public class TimelineCacheUpdateWaiterTests
    {
        [Fact]
        public void WaitCompletesOnTheNextUpdateAndResetWaitsForALaterOne()
        {
            var updates = new Subject<TimelineCacheUpdated>();
            var waiter = new TimelineCacheUpdateWaiter(updates);

            var first = waiter.Wait();
            Assert.False(first.IsCompleted);
            updates.OnNext(new TimelineCacheUpdated());
            Assert.True(first.IsCompleted);
            // Once completed, Wait keeps returning the same task until Reset is called.
            Assert.Same(first, waiter.Wait());

            waiter.Reset();
            var second = waiter.Wait();
            Assert.False(second.IsCompleted);
            updates.OnNext(new TimelineCacheUpdated());
            Assert.True(second.IsCompleted);
        }

        [Fact]
        public void AfterDisposeAnUpdateCompletesNothing()
        {
            var updates = new Subject<TimelineCacheUpdated>();
            var waiter = new TimelineCacheUpdateWaiter(updates);
            // Taken before Dispose, so the test shows that a task still pending at that point is
            // left incomplete.
            var pending = waiter.Wait();

            waiter.Dispose();
            updates.OnNext(new TimelineCacheUpdated());

            Assert.False(pending.IsCompleted);
            // Dispose must unsubscribe, leaving the subject with no observers.
            Assert.False(updates.HasObservers);
        }
    }
}
