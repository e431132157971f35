using System.Reflection;

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders
{
    public static class AssemblyLoadHelper
    {
        /// <summary>
        /// Loads a plug-in assembly from its path, so its dependencies are looked for beside it.
        /// </summary>
        public static Assembly LoadAssembly(string path) => Assembly.LoadFrom(path);
    }
}
