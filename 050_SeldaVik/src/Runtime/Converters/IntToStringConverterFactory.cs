/*
 * Supplies int-to-string converters only, each a ToStringConverter with an empty message and no
 * warning, so it needs no parameter factory.
 */
using SeldaVik.Core;
using System;

namespace SeldaVik.Runtime.Converters
{
    public class IntToStringConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(int) && to == typeof(string);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new ToStringConverter("", false);
        }
    }
}
