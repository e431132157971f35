/*
 * Declares three levels, None, Warn and Strict, numbered 0 to 2; default is None.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum ApproveServerTagsType
    {
        None,
        Warn,
        Strict
    }
}
