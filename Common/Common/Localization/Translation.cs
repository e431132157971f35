using System.Collections.Generic;

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>
    /// The texts the client shows, by key; a key with no text gives the key itself.
    /// </summary>
    public class Translation
    {
        private readonly IDictionary<string, string> _texts;

        private Translation(IDictionary<string, string> texts)
        {
            _texts = texts;
        }

        public static Translation Current { get; } = new Translation(new Dictionary<string, string>
        {
            ["AddOutlookCalendarPageTitle"] = "Add Outlook calendar",
            ["EditOutlookCalendarPageTitle"] = "Edit Outlook calendar",
            ["PersonalCalendar"] = "Personal calendar",
        });

        public string this[string key] => _texts.TryGetValue(key, out var text) ? text : key;
    }
}
