/*
 * Wraps an Autofac component context that the constructor receives and keeps for the locator's
 * lifetime.
 */
using Autofac;

namespace Finkit.ManicTime.Shared.Ioc.Autofac
{
    public class AutofacServiceLocator : IServiceLocator
    {
        private readonly IComponentContext _componentContext;

        public AutofacServiceLocator(IComponentContext componentContext)
        {
            _componentContext = componentContext;
        }
    }
}
