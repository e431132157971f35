namespace ClientPlugins.Timelines.OutlookCalendar
{
	/// <summary>
	/// One Outlook calendar folder that a timeline reads, with the color of its activities.
	/// </summary>
	public class OutlookCalendar
	{
		public string Name { get; set; }

		public string OutlookCalendarId { get; set; }

		public int Color { get; set; }
	}
}
