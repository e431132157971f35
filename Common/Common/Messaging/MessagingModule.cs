using Autofac;

namespace Finkit.ManicTime.Common.Messaging
{
    /// <summary>
    /// Registers the client that talks to the running tracker.
    /// </summary>
    public class MessagingModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MessageClient>();
        }
    }
}
