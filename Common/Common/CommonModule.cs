using Autofac;

namespace Finkit.ManicTime.Common
{
    /// <summary>
    /// Registers the common services.
    /// </summary>
    public class CommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Pw>().As<IPw>().SingleInstance();
        }
    }
}
