using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins.Groups
{
    /// <summary>
    /// Activities of one kind, shown with one name and color.
    /// </summary>
    public class Group
    {
        public Timeline Timeline { get; set; }

        public string DisplayName { get; set; }

        public int Color { get; set; }
    }
}
