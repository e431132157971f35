/*
 * Declares three named choices, All, Selected and NotSelected, numbered 0 to 2; default(ApplyTo)
 * is All.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum ApplyTo
    {
        All,
        Selected,
        NotSelected
    }
}
