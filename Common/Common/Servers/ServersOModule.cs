using Autofac;

namespace Finkit.ManicTime.Common.Servers
{
    // PLACEHOLDER (issue 5)
    public class ServersOModule : Module
    {
    }
}
