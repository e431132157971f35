namespace Finkit.ManicTime.Common.Servers.Repositories
{
    // PLACEHOLDER (issue 5)
    public interface IPE
    {
        string DOrNull(string value);
    }
}
