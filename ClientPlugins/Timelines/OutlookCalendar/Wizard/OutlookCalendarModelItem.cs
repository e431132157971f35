using Outlook;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	/// <summary>
	/// A calendar folder in the wizard's list, ticked when the timeline is to read it.
	/// </summary>
	public class OutlookCalendarModelItem
	{
		public CalendarFolder OutlookCalendarFolder { get; set; }

		public bool IsChecked { get; set; }
	}
}
