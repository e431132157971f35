namespace Finkit.ManicTime.Common
{
    // PLACEHOLDER (issue 5)
    public interface IPw
    {
    }
}
