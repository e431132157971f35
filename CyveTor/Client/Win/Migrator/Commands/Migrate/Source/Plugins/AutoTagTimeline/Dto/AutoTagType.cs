/*
 * Declares three named tag kinds, numbered 0 to 2; default(AutoTagType) is Regular.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum AutoTagType
    {
        Regular,
        Absorb,
        Append
    }
}
