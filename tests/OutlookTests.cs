/*
 * Checks the calendar timeline plugin against the in-memory OutlookSession. It covers the wizard
 * page that lists calendar folders when a timeline is added or edited, and the importer that turns
 * appointments into activities and groups. OutlookSession.CalendarFolders is static, so each test
 * clears it before adding its folders, and it builds the container afterwards. CreateContainer
 * registers the timeline type under the name the tests create it by, so timelines come from the
 * same factory the client module provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using CyveTor.Client;
using CyveTor.Client.Timelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Outlook;
using Xunit;

namespace Tests
{
    public class OutlookTests
    {
        /// <summary>
        /// Only the day matters here; appointments are placed by hours from its midnight.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 10);

        private static IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<ManicTimeClientModule>();
            builder.RegisterInstance(new GlobalAppSettings());
            builder.RegisterType<AddOutlookCalendarSourceTimelineViewModel>();
            var container = builder.Build();
            // Registers the timeline type under its schema name, so ITimelineFactory.Create can
            // build it.
            container.Resolve<TimelineFactory>().Register<OutlookCalendarTimeline>("OutlookCalendar");
            return container;
        }

        private static CalendarFolder AddFolder(string id, string name)
        {
            var folder = new CalendarFolder { Id = id, Name = name };
            // Folders go into the shared static list and stay there until a test clears it.
            OutlookSession.CalendarFolders.Add(folder);
            return folder;
        }

        private static Appointment Appointment(string subject, DateTime start, DateTime end, params string[] categories)
        {
            var appointment = new Appointment { Subject = subject, Start = start, End = end };
            appointment.Categories.AddRange(categories);
            return appointment;
        }

        [Fact]
        public void OnViewLoaded_ListsTheFoldersAndTicksTheEditedTimelinesCalendars()
        {
            OutlookSession.CalendarFolders.Clear();
            AddFolder("home", "Home");
            AddFolder("work", "Work");
            using var container = CreateContainer();

            // The edited timeline holds one calendar, a 15 minute interval and categories turned
            // off.
            var edited = (OutlookCalendarTimeline)container.Resolve<ITimelineFactory>().Create("OutlookCalendar", "OutlookCalendar");
            edited.UpdateInterval = TimeSpan.FromMinutes(15);
            edited.UseCategories = false;
            edited.OutlookCalendars = new List<OutlookCalendar> { new OutlookCalendar { Name = "Work", OutlookCalendarId = "work", Color = 7 } };
            var editPage = container.Resolve<AddOutlookCalendarSourceTimelineViewModel>();
            editPage.State = new TimelineEditorWizardState { EditedTimeline = edited };
            // OnViewLoaded fills the page from State. For an edited timeline it ticks the folders
            // whose IDs the timeline lists, here work only.
            editPage.OnViewLoaded(false);

            Assert.Equal(new[] { "home", "work" }, editPage.OutlookCalendars.Select(c => c.OutlookCalendarFolder.Id));
            Assert.Equal(new[] { false, true }, editPage.OutlookCalendars.Select(c => c.IsChecked));
            Assert.Equal("Edit Outlook calendar", editPage.Title);
            // For an edited timeline the interval is shown in seconds: 15 minutes becomes 900.
            Assert.Equal("900", editPage.UpdateInterval);
            Assert.False(editPage.UseCategories);
            Assert.True(editPage.MultipleCalendars);

            // A new timeline: the folders are listed, none ticked, the defaults stay.
            var addPage = container.Resolve<AddOutlookCalendarSourceTimelineViewModel>();
            // With no edited timeline in State, the page's own interval text and category setting
            // are kept.
            addPage.State = new TimelineEditorWizardState();
            addPage.OnViewLoaded(false);

            Assert.Equal(2, addPage.OutlookCalendars.Count);
            Assert.DoesNotContain(addPage.OutlookCalendars, c => c.IsChecked);
            Assert.Equal("Add Outlook calendar", addPage.Title);
            Assert.Equal("15", addPage.UpdateInterval);
            Assert.True(addPage.UseCategories);
        }

        [Fact]
        public void GetEvents_TakesTheAppointmentsStartingInTheRange_GroupedByCategoryOrCalendar()
        {
            OutlookSession.CalendarFolders.Clear();
            var home = AddFolder("home", "Home");
            home.Appointments.Add(Appointment("Early", Day, Day.AddHours(1)));
            home.Appointments.Add(Appointment("Dentist", Day.AddHours(9), Day.AddHours(10), "Health", "Errands"));
            // Only appointments starting in the range are taken. This one starts an hour before
            // min, and Tomorrow starts at max, so neither appears.
            home.Appointments.Add(Appointment("Late yesterday", Day.AddHours(-1), Day.AddHours(1)));
            home.Appointments.Add(Appointment("Tomorrow", Day.AddDays(1), Day.AddDays(1).AddHours(1), "Health"));
            var holiday = Appointment("Holiday", Day, Day.AddDays(1));
            // An all-day appointment is moved by dayStart. Asserted below: it runs from two hours
            // after Day to two hours after the next midnight.
            holiday.AllDayEvent = true;
            home.Appointments.Add(holiday);
            var work = AddFolder("work", "Work");
            work.Appointments.Add(Appointment("Checkup", Day.AddHours(14), Day.AddHours(15), "Health"));
            // Gone names a folder that doesn't exist, so it adds nothing.
            var calendars = new[]
            {
                new OutlookCalendar { Name = "Home", OutlookCalendarId = "home", Color = 1 },
                new OutlookCalendar { Name = "Work", OutlookCalendarId = "work", Color = 2 },
                new OutlookCalendar { Name = "Gone", OutlookCalendarId = "removed", Color = 3 },
            };
            using var container = CreateContainer();
            var entityFactory = container.Resolve<ITimelineEntityFactory>();
            var timeline = container.Resolve<ITimelineFactory>().Create("OutlookCalendar", "OutlookCalendar");

            // Groups and activities are made through the entity factory on the one timeline, so
            // every result belongs to it.
            List<Activity> GetEvents(bool useCategories) => OutlookCalendarImporter.GetEvents(
                outlookCalendars: calendars,
                useCategories: useCategories,
                getWorkGroup: () => entityFactory.Create<Group>(timeline),
                getActivity: () => entityFactory.Create<Activity>(timeline),
                min: Day,
                max: Day.AddDays(1),
                dayStart: TimeSpan.FromHours(2));

            var byCategory = GetEvents(true);
            // Dentist has two categories and is grouped by the first. Appointments with none fall
            // back to their calendar's name.
            Assert.Equal(
                new[] { "Early/Home", "Dentist/Health", "Holiday/Home", "Checkup/Health" },
                byCategory.Select(a => a.DisplayName + "/" + a.Group.DisplayName));
            // Category groups span calendars: Dentist and Checkup share Health. Its color is 1,
            // Home's color, because the group was first made for Dentist.
            Assert.Same(byCategory[1].Group, byCategory[3].Group);
            Assert.Equal(1, byCategory[3].Group.Color);
            Assert.Equal(Day.AddHours(2), byCategory[2].StartLocalTime);
            Assert.Equal(Day.AddDays(1).AddHours(2), byCategory[2].EndLocalTime);
            Assert.All(byCategory, a => Assert.Same(timeline, a.Timeline));

            var byCalendar = GetEvents(false);
            Assert.Equal(
                new[] { "Early/Home", "Dentist/Home", "Holiday/Home", "Checkup/Work" },
                byCalendar.Select(a => a.DisplayName + "/" + a.Group.DisplayName));
            // Without categories the group is the calendar: Early and Dentist share Home, and
            // Checkup's group takes Work's color, 2.
            Assert.Same(byCalendar[0].Group, byCalendar[1].Group);
            Assert.Equal(2, byCalendar[3].Group.Color);
        }
    }
}
