/*
 * Extracts the first element of a Spread<T> as a plain T. CanConvert accepts a source that is
 * exactly Spread<to>. The converter built by reflection for that T returns slice 0, or default(T)
 * when there is none.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class SpreadToScalarConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            Type spread = typeof(Spread<>).MakeGenericType(to);
            return from == spread;
        }

        private class SpreadToScalarConverter<T> : ITypeConverter
        {
            public object Convert(object from)
            {
                Spread<T> spread = (Spread<T>)from;

                // A null spread and a spread with zero slices both fall back to default(T), for
                // example 0 for int. Slices after the first are ignored.
                if (spread?.SliceCount > 0)
                {
                    return spread[0];
                }
                else
                {
                    return default(T);
                }
            }

            public bool Warning => false;
            public string WarnMessage => "Converting from spread to scalar";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            Type genericWrapperType = typeof(SpreadToScalarConverter<>).MakeGenericType(to);
            ITypeConverter converter = Activator.CreateInstance(genericWrapperType) as ITypeConverter;
            return converter;
        }
    }
}
