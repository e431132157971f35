using System.Reflection;

namespace Finkit.ManicTime.Shared
{
    /// <summary>
    /// The assembly of the running program, set first thing in Main.
    /// </summary>
    public static class MainAssembly
    {
        public static Assembly Current { get; set; }
    }
}
