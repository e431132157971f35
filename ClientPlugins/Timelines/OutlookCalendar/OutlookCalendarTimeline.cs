using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Client;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarTimeline : Timeline
	{
		/// <summary>
		/// The calendars the timeline reads; empty when none is stored.
		/// </summary>
		public List<OutlookCalendar> OutlookCalendars
		{
			get => this.GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars") ?? new List<OutlookCalendar>();
			set { Properties["OutlookCalendars"] = value; }
		}

		/// <summary>
		/// Groups the activities by the appointments' categories instead of by calendar.
		/// </summary>
		public bool UseCategories
		{
			get => this.GetPropertyValueOrDefault<bool>("UseCategories");
			set { Properties["UseCategories"] = value; }
		}

		public OutlookCalendarTimeline(
			TimelineType timelineType,
			string typeName,
			string genericTypeName,
			Func<Timeline, string> getDefaultDisplayName)
			: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{
		}
	}
}
