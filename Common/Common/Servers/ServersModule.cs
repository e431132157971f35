using Autofac;
using Finkit.ManicTime.Common.Servers.Repositories;

namespace Finkit.ManicTime.Common.Servers
{
    /// <summary>
    /// Registers the services that read what the main application stored.
    /// </summary>
    public class ServersModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PasswordEncryption>().As<IPasswordEncryption>().SingleInstance();
        }
    }
}
