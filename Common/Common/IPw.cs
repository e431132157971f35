/*
 * An empty interface and an empty class that implements it.
 */
namespace Finkit.ManicTime.Common
{
    public interface IPw
    {
    }

    public class Pw : IPw
    {
    }
}
