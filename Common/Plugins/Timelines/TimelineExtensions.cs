namespace Finkit.ManicTime.Plugins.Timelines
{
    public static class TimelineExtensions
    {
        /// <summary>
        /// The property's value, or the type's default when it is not set or of another type.
        /// </summary>
        public static T GetPropertyValueOrDefault<T>(this Timeline timeline, string key) =>
            timeline.Properties.TryGetValue(key, out var value) && value is T typedValue ? typedValue : default(T);
    }
}
