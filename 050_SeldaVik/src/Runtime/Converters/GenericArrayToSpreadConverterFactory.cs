/*
 * Builds converters that turn a T[] into a Spread<T> with the same element type. CanConvert needs
 * an array source and a closed Spread<> target whose type argument equals the array's element
 * type. CreateConverter checks that again and builds the private Converter<T> by reflection for
 * that element type. Each converter owns one Spread<T> that it refills on every call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;

namespace SeldaVik.Runtime.Converters
{
    public class GenericArrayToSpreadConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            // Out is not a generic type, so we cannot fill the spread
            if (!from.IsArray) return false;
            if (!to.IsGenericType) return false;
            if(to.GetGenericTypeDefinition() != typeof(Spread<>)) return false;
            // The element types must be equal exactly, so int[] to Spread<long> is rejected, as is
            // a derived element type.
            return from.GetElementType() == to.GetGenericArguments()[0];
        }
        

        private class Converter<T> : ITypeConverter
        {
            /// <summary>
            /// Each converter has one spread, and every Convert returns this same instance, so a
            /// caller that keeps an earlier result will see it overwritten.
            /// </summary>
            Spread<T> spread = new Spread<T>();
            public object Convert(object from)
            {
                T[] array = (T[])from;

                if(from != null)
                {
                    spread.Set(array, array.Length);
                }
                else
                {
                    // A null array gives back the same spread emptied, not null.
                    spread.SliceCount = 0;
                }
                


                return spread;
            }

            public bool Warning => false;
            public string WarnMessage => "Array to scalar";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            if (!CanConvert(from, to)) throw new InvalidOperationException("Cannot create converter, CanConvert has not been called to verify that this converter is valid");
            Type genericWrapperType = typeof(Converter<>).MakeGenericType(to.GenericTypeArguments[0]);
            ITypeConverter converter = Activator.CreateInstance(genericWrapperType) as ITypeConverter;
            return converter;
        }
    }
}
