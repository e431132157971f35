using System;
using System.Reactive.Subjects;
using Shared.Storage.Reporting;
using Shared.Storage.Timelines.Caching;

// A caller of TimelineCacheUpdateWaiter: it hands the waiter its own stream of cache updates,
// waits for one, publishes it, and waits again after Reset.
var updates = new Subject<TimelineCacheUpdated>();
using var waiter = new TimelineCacheUpdateWaiter(updates);

var wait = waiter.Wait();
Console.WriteLine($"Waiting for an update: completed = {wait.IsCompleted}");
updates.OnNext(new TimelineCacheUpdated());
await wait;
Console.WriteLine($"Update published: completed = {wait.IsCompleted}");

waiter.Reset();
var next = waiter.Wait();
Console.WriteLine($"After Reset a new wait: completed = {next.IsCompleted}");
updates.OnNext(new TimelineCacheUpdated());
await next;
Console.WriteLine($"Next update published: completed = {next.IsCompleted}");
