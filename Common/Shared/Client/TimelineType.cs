namespace Finkit.ManicTime.Shared.Client
{
    /// <summary>
    /// The kind of a timeline, by the name that its timelines are matched with.
    /// </summary>
    public class TimelineType
    {
        public TimelineType(string typeName)
        {
            TypeName = typeName;
        }

        public string TypeName { get; }
    }
}
