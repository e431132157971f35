namespace Shared.Storage.Timelines.Caching
{
	/// <summary>
	/// Published each time the timeline cache has been updated.
	/// </summary>
	public class TimelineCacheUpdated
	{
	}
}
