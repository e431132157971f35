/*
 * Registers the entity and timeline factories as single instances, so each resolve from the
 * container gets the same shared object.
 */
using Autofac;
using CyveTor.Client.Timelines;
using Finkit.ManicTime.Plugins;

namespace CyveTor.Client
{
    /// <summary>
    /// Registers the client's services that plug-ins are handed.
    /// </summary>
    public class ManicTimeClientModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimelineEntityFactory>().As<ITimelineEntityFactory>().SingleInstance();
            // AsSelf lets callers reach Register, which ITimelineFactory lacks, so types they
            // register land in the same instance whose Create reads them.
            builder.RegisterType<TimelineFactory>().AsSelf().As<ITimelineFactory>().SingleInstance();
        }
    }
}
