using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins
{
    /// <summary>
    /// Creates a new timeline of a type that a plug-in brings.
    /// </summary>
    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string genericTypeName);
    }
}
