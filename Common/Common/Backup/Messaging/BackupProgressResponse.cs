namespace Finkit.ManicTime.Common.Backup.Messaging
{
    // PLACEHOLDER (issue 3)
    public class BackupProgressResponse
    {
    }
}
