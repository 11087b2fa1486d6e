/*
 * Wraps a value of type T as T? when the target is exactly Nullable<T>, building the converter for
 * T by reflection.
 */
using SeldaVik.Core;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class StructToNullableConverterFactory : ITypeConverterFactory
    {
        private class StructToNullableConverter<T> : ITypeConverter where T : struct
        {
            public object Convert(object from)
            {
                // This unboxes into T?, so a null input gives null. Boxing a T? that has a value
                // produces a boxed T, so callers get the same runtime type as the input.
                return (T?)from;
            }

            public bool Warning => false;
            public string WarnMessage => "Converting from scalar to optional";
        }

        public bool CanConvert(Type from, Type to)
        {
            return from.IsValueType && to.IsGenericType && to.GetGenericArguments()[0].IsValueType && to.GetGenericTypeDefinition() == typeof(Nullable<>) && to.GetGenericArguments()[0] == from;
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            Type genericWrapperType = typeof(StructToNullableConverter<>).MakeGenericType(from);
            ITypeConverter converter = Activator.CreateInstance(genericWrapperType) as ITypeConverter;
            return converter;
        }
    }
}
