/*
 * Defines the contract for supplying a default-value function per type, plus a generic helper that
 * calls that function and casts its result to the requested type.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SeldaVik.Core
{
    public interface IFriendlyDefaultProvider
    {
        bool TryGetProvider(Type type, out Func<object> provideFriendlyFunc);
    }
}

namespace SeldaVik.Core.Defaults
{
    public static class FriendlyDefaultProviderExtensionMethods
    {
        public static bool TryGetFriendlyDefault<T>(this IFriendlyDefaultProvider provider, out T friendlyDefault)
        {
            if (provider.TryGetProvider(typeof(T), out var friendly))
            {
                // The cast throws InvalidCastException if the provider returns a value of another
                // type; on a miss, friendlyDefault is default(T).
                friendlyDefault = (T)friendly();
                return true;
            }
            else
            {
                friendlyDefault = default;
                return false;
            }
        }
    }
}
