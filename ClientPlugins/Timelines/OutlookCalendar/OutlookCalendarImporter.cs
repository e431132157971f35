using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Outlook;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	/// <summary>
	/// Reads calendars and appointments from Outlook.
	/// </summary>
	public static class OutlookCalendarImporter
	{
		public static List<CalendarFolder> GetAllCalendarFolders()
		{
			return OutlookSession.CalendarFolders.ToList();
		}

		/// <summary>
		/// The appointments of the calendars that start in [min, max), as activities. An all-day
		/// appointment is moved by dayStart, so it covers the user's day. With useCategories the
		/// activities are grouped by their appointment's first category (an appointment with none
		/// stays in its calendar's group), else by calendar; a group takes the color of the
		/// calendar it was first made for. Calendars no longer in Outlook are skipped. The list is
		/// built before it is returned, so any error of Outlook comes out of this call.
		/// </summary>
		public static List<Activity> GetEvents(
			IEnumerable<OutlookCalendar> outlookCalendars,
			bool useCategories,
			Func<Group> getWorkGroup,
			Func<Activity> getActivity,
			DateTime min,
			DateTime max,
			TimeSpan dayStart)
		{
			var groups = new Dictionary<(bool, string), Group>();
			var activities = new List<Activity>();
			foreach (var calendar in outlookCalendars)
			{
				var folder = OutlookSession.CalendarFolders.FirstOrDefault(f => f.Id == calendar.OutlookCalendarId);
				if (folder == null)
					continue;

				foreach (var appointment in folder.Appointments)
				{
					var start = appointment.AllDayEvent ? appointment.Start + dayStart : appointment.Start;
					var end = appointment.AllDayEvent ? appointment.End + dayStart : appointment.End;
					if (start < min || start >= max)
						continue;

					var category = useCategories ? appointment.Categories.FirstOrDefault() : null;
					var key = category != null ? (true, category) : (false, calendar.OutlookCalendarId);
					if (!groups.TryGetValue(key, out var group))
					{
						group = getWorkGroup();
						group.DisplayName = category ?? calendar.Name;
						group.Color = calendar.Color;
						groups.Add(key, group);
					}

					var activity = getActivity();
					activity.DisplayName = appointment.Subject;
					activity.StartLocalTime = start;
					activity.EndLocalTime = end;
					activity.Group = group;
					activities.Add(activity);
				}
			}

			return activities;
		}
	}
}
