namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPE
    {
        /// <summary>
        /// Unprotects a value that the main application protected for this user; null when it can't.
        /// </summary>
        string DOrNull(string value);
    }
}
