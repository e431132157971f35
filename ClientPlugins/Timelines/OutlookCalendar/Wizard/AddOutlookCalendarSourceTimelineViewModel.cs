/*
 * A wizard page where the user picks Outlook calendar folders, a title, an update interval and
 * whether to use categories, then creates a new Outlook calendar timeline or updates the edited
 * one. On first load it lists every calendar folder from the importer. When editing, it pre-checks
 * the folders already on the timeline and copies that timeline's settings. CanMoveToNextPage
 * repairs the interval text on the UI dispatcher and calls Initialize, which builds the chosen
 * calendar list, fills the timeline, imports today's events once and registers the timeline with
 * the wizard state. The page is always last, so finishing it ends the wizard.
 */
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory timelineFactory;
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;

		/// <summary>
		/// Interval in seconds, kept as text so the view can bind to it directly; Initialize parses
		/// it.
		/// </summary>
		private string updateInterval;
		private string title;
		private List<OutlookCalendarModelItem> outlookCalendars;

		public string UpdateInterval
		{
			get { return updateInterval; }
			set
			{
				if (updateInterval == value) return;
				updateInterval = value;
				OnPropertyChanged("UpdateInterval");
			}
		}

		public string Title
		{
			get { return title; }
			set
			{
				if (title == value) return;
				title = value;
				OnPropertyChanged("Title");
			}
		}

		public List<OutlookCalendarModelItem> OutlookCalendars
		{
			get
			{
				return outlookCalendars;
			}
			set
			{
				if (outlookCalendars == value) return;
				outlookCalendars = value;
				OnPropertyChanged("OutlookCalendars");
			}
		}

		private bool connectionStatusVisible;

		public bool ConnectionStatusVisible
		{
			get { return connectionStatusVisible; }
			set
			{
				if (connectionStatusVisible == value) return;
				connectionStatusVisible = value;
				OnPropertyChanged("ConnectionStatusVisible");
			}
		}

		private Exception error;

		public Exception Error
		{
			get { return error; }
			set
			{
				if (error == value) return;
				error = value;
				OnPropertyChanged("Error");
			}
		}

		/// <summary>
		/// True while the list is not loaded yet (null) or holds two or more folders; exactly one
		/// or zero folders gives false.
		/// </summary>
		public bool MultipleCalendars => OutlookCalendars == null || OutlookCalendars.Count > 1;

		private bool useCategories;

		public bool UseCategories
		{
			get
			{
				return useCategories;
			}
			set
			{
				if (useCategories == value) return;
				useCategories = value;
				OnPropertyChanged("UseCategories");
			}
		}

		public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			this.timelineFactory = timelineFactory;
			this.timelineEntityFactory = timelineEntityFactory;
			this._globalAppSettings = globalAppSettings;
			Name = Translation.Current["AddOutlookCalendarPageTitle"];
			Title = Translation.Current["AddOutlookCalendarPageTitle"];
			UpdateInterval = "15";
			HelpTopic = WebTopics.HelpAddOutlookTimeline;
			UseCategories = true;
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			if (!isReloaded)
			{
				var calendars = OutlookCalendarImporter.GetAllCalendarFolders()
					.Select(f => new OutlookCalendarModelItem { OutlookCalendarFolder = f })
					.ToList();
				// The list is rebuilt only when the folder count changes. A reload that finds the
				// same number of folders, say 3 and 3, keeps the existing items and the user's
				// checks.
				if (OutlookCalendars == null || OutlookCalendars.Count() != calendars.Count)
				{
					OutlookCalendars = calendars;
					if (State.EditedTimeline != null)
					{
						// Folders are matched to the timeline's saved calendars by folder Id.
						foreach (var calendar in OutlookCalendars.Where(c => IsCheckedCalendar(c)))
							calendar.IsChecked = true;

						Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["EditOutlookCalendarPageTitle"] : State.EditedTimeline.DisplayName;
						// The stored TimeSpan becomes whole seconds as text, so 15 minutes shows
						// as "900".
						UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
						UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
					}
				}
			}

			base.OnViewLoaded(isReloaded);
			OnPropertyChanged("ShowAllCalendars");
		}

		private bool IsCheckedCalendar(OutlookCalendarModelItem item)
		{
			return ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.Any(x => x.OutlookCalendarId == item.OutlookCalendarFolder.Id);
		}

		public override Task<bool> CanMoveToNextPage()
		{
			// The body is marshalled onto the UI thread because it reads and sets bound
			// properties. The returned task completes with its result.
			return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
			{
				// Empty or non-integer text is reset to "15" before Initialize, so int.Parse there
				// only sees text that already parsed. For example, "abc" becomes "15", which is 15
				// seconds.
				if (string.IsNullOrEmpty(UpdateInterval))
					UpdateInterval = "15";
				else
				{
					int unused;
					if (!int.TryParse(UpdateInterval, out unused))
						UpdateInterval = "15";
				}

				// Initialize also returns false without an exception when no calendar is checked,
				// so Error may stay unset while the status is shown.
				if (!Initialize())
				{
					ConnectionStatusVisible = true;
					return false;
				}

				return true;
			}));
		}

		private bool Initialize()
		{
			try
			{
				// Each checked folder keeps its colour from the edited timeline when one exists;
				// GetOutlookCalendarColor supplies a default otherwise.
				var calendars = OutlookCalendars.Where(c => c.IsChecked).Select(f => new OutlookCalendar { Name = f.OutlookCalendarFolder.Name, OutlookCalendarId = f.OutlookCalendarFolder.Id, Color = GetOutlookCalendarColor(f.OutlookCalendarFolder.Id) }).ToList();
				if (calendars.Count == 0)
					return false;

				if (State.EditedTimeline == null)
				{
					var timeline = (OutlookCalendarTimeline)timelineFactory.Create("OutlookCalendar", "OutlookCalendar");
					timeline.SourceTypeName = "OutlookCalendar";
					timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["PersonalCalendar"];
					timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 600 : int.Parse(UpdateInterval));
					timeline.SourceAddress = "";
					timeline.OutlookCalendars = calendars;
					timeline.UseCategories = UseCategories;

					// Imports events from today's midnight to tomorrow's, shifted by the
					// configured day start. The factories create Group and Activity entities owned
					// by this timeline. This runs before AddTimeline, so a throwing import means
					// the timeline is never added.
					OutlookCalendarImporter.GetEvents(
						outlookCalendars: calendars,
						useCategories: UseCategories,
						getWorkGroup: () => timelineEntityFactory.Create<Group>(timeline),
						getActivity: () => timelineEntityFactory.Create<Activity>(timeline),
						min: Clock.Now().Date,
						max: Clock.Now().AddDays(1).Date,
						dayStart: _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan()
					);

					// New timelines are added; the edited branch below calls UpdateTimeline on the
					// existing one instead.
					State.AddTimeline(timeline);
				}
				else
				{
					var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
					timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["PersonalCalendar"];
					timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 600 : int.Parse(UpdateInterval));
					timeline.SourceAddress = "";
					timeline.OutlookCalendars = calendars;
					timeline.UseCategories = UseCategories;

					OutlookCalendarImporter.GetEvents(
						outlookCalendars: calendars,
						useCategories: UseCategories,
						getWorkGroup: () => timelineEntityFactory.Create<Group>(timeline),
						getActivity: () => timelineEntityFactory.Create<Activity>(timeline),
						min: Clock.Now().Date,
						max: Clock.Now().AddDays(1).Date,
						dayStart: _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan()
					);

					State.UpdateTimeline(timeline);
				}
				return true;
			}
			catch (Exception e)
			{
				// Any exception, from the importer, parsing or a cast, is kept for the view and
				// keeps the wizard on this page.
				Error = e;
				return false;

			}
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// No following page; IsLastPage is true.
			return null;
		}

		public override bool IsLastPage => true;

		/// <summary>
		/// Looks up the colour by calendar Id on the edited timeline. SingleOrDefault throws if two
		/// saved entries share an Id, and Initialize catches that.
		/// </summary>
		private int GetOutlookCalendarColor(string calendarId)
		{
			if (State.EditedTimeline != null)
			{
				var cal = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(c => c.OutlookCalendarId == calendarId);
				if (cal != null)
					return cal.Color;
			}

			// Calendars not found on the edited timeline, and all calendars of a new timeline, get
			// this fixed RGB colour.
			return ColorHelper.RgbValuesToColor(166, 56, 121);
		}
	}
}
