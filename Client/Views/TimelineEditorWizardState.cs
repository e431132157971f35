using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views
{
    /// <summary>
    /// The state of the wizard that adds or edits a timeline: the timeline being edited, if any,
    /// and the timelines that the wizard's pages added or changed, for the editor to save.
    /// </summary>
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }

        public List<Timeline> AddedTimelines { get; } = new List<Timeline>();

        public List<Timeline> UpdatedTimelines { get; } = new List<Timeline>();

        public void AddTimeline(Timeline timeline)
        {
            AddedTimelines.Add(timeline);
        }

        public void UpdateTimeline(Timeline timeline)
        {
            UpdatedTimelines.Add(timeline);
        }
    }
}
