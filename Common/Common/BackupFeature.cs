namespace Finkit.ManicTime.Common
{
    /// <summary>
    /// What a backup holds; CoreDatabase is the default.
    /// </summary>
    public enum BackupFeature
    {
        CoreDatabase,
        ReportsDatabase
    }
}
