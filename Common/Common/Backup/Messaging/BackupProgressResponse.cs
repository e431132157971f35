namespace Finkit.ManicTime.Common.Backup.Messaging
{
    /// <summary>
    /// One step of a running backup: what is done now, and how far the backup has come (0 to 100).
    /// </summary>
    public class BackupProgressResponse
    {
        public BackupProgressResponse(string message, int percent)
        {
            Message = message;
            Percent = percent;
        }

        public string Message { get; }

        public int Percent { get; }
    }
}
