/*
 * Lets callers await the next timeline cache update notification. Wait subscribes on its first
 * call and returns a shared task that the next update from the observable completes. Reset swaps
 * in a fresh, uncompleted task so that later Wait calls await a newer update. Dispose ends the
 * subscription, and every change to state happens under one lock.
 */
using System;
using System.Threading.Tasks;
using Shared.Storage.Timelines.Caching;

namespace Shared.Storage.Reporting
{
	public class TimelineCacheUpdateWaiter : IDisposable
	{
	    readonly object _syncRoot = new object();

        private readonly IObservable<TimelineCacheUpdated> _timelineCacheUpdatedObservable;

		private IDisposable _timelineCacheUpdatedSubscription;

		private TaskCompletionSource<bool> _taskCompletionSource;

		public TimelineCacheUpdateWaiter(IObservable<TimelineCacheUpdated> timelineCacheUpdatedObservable)
		{
		    _timelineCacheUpdatedObservable = timelineCacheUpdatedObservable;
		}

        public Task Wait()
		{
		    lock (_syncRoot)
		    {
		        if (_timelineCacheUpdatedSubscription == null)
		        {
		            _timelineCacheUpdatedSubscription = _timelineCacheUpdatedObservable.Subscribe(OnTimelineCacheUpdate);
                }

		        if (_taskCompletionSource == null)
		        {
		            _taskCompletionSource = new TaskCompletionSource<bool>();
		        }

		        return _taskCompletionSource.Task;
            }
		}

		public void Reset()
		{
            lock (_syncRoot)
            {
                _taskCompletionSource = new TaskCompletionSource<bool>();
            }
        }

        public void Dispose()
		{
            lock (_syncRoot)
            {
                _timelineCacheUpdatedSubscription?.Dispose();
                _timelineCacheUpdatedSubscription = null;
            }
		}

		private void OnTimelineCacheUpdate(TimelineCacheUpdated timelineCacheUpdated)
		{
		    // TrySetResult makes repeated updates harmless: once completed, the task stays
		    // completed until Reset replaces its source.
		    lock (_syncRoot)
		        _taskCompletionSource?.TrySetResult(true);
        }
	}
}
