/*
 * Declares three grouping choices, numbered 0 to 2; default(FreshBooksSyncGroupOption) is
 * DayTagNote.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public enum FreshBooksSyncGroupOption
    {
        DayTagNote,
        DayTagCombinedNotes,
        DayTagWithoutNotes
    }
}
