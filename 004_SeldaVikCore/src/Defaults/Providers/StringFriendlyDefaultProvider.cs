/*
 * Supplies string.Empty as the default for string, so strings start empty rather than null; any
 * other type gets a throwing function and a false result.
 */
using System;

namespace SeldaVik.Core.Defaults.Providers
{
    public class StringFriendlyDefaultProvider : IFriendlyDefaultProvider
    {
        public bool TryGetProvider(Type type, out Func<object> provideFriendlyFunc)
        {
            if (type == typeof(string))
            {
                provideFriendlyFunc = () => string.Empty;
                return true;
            }
            else
            {
                provideFriendlyFunc = () => throw new InvalidOperationException("type not supported");
                return false;
            }
        }
    }
}
