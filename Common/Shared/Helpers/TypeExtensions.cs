/*
 * Gives true only when TInterface is an interface and the type implements it or is that interface.
 * A class as TInterface always gives false.
 */
using System;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class TypeExtensions
    {
        public static bool ImplementsInterface<TInterface>(this Type type) =>
            typeof(TInterface).IsInterface && typeof(TInterface).IsAssignableFrom(type);
    }
}
