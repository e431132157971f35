namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPasswordEncryption
    {
        /// <summary>
        /// Unprotects a value that the main application protected for this user; null when it can't.
        /// </summary>
        string DecryptOrNull(string value);
    }
}
