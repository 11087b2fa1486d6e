/*
 * Wraps a single value into a one-element collection. ScalarToReadOnlyListConverterFactory targets
 * IReadOnlyList<T>, List<T> or T[]. It picks either a reused one-slot array or a fresh List<T> per
 * call. ScalarToSpreadConverterFactory targets Spread<T> and refills one Spread<T> owned by each
 * converter. Both factories build the generic converter for the source type by reflection.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class ScalarToReadOnlyListConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            // Accepts IReadOnlyList<T>, List<T> or T[]; a List<T> target gets a List<T>,
            // the others get a T[].
            return to == typeof(IReadOnlyList<>).MakeGenericType(from) || to == typeof(List<>).MakeGenericType(from) || to.IsArray && to.GetElementType() == from;
        }

        private class ScalarToArrayConverter<T> : ITypeConverter
        {
            /// <summary>
            /// The one-slot array is shared: every call overwrites slot 0 and returns the same
            /// instance, so earlier results change too.
            /// </summary>
            private T[] array = new T[1];

            public object Convert(object from)
            {
                array[0] = (T)from;
                return array;
            }

            public bool Warning => false;
            public string WarnMessage => "Converting from scalar to read only list";
        }

        private class ScalarToListConverter<T> : ITypeConverter
        {
            public object Convert(object from)
            {
                // A new list is made on each call, so callers may keep or modify it without
                // affecting later results.
                return new List<T> { (T)from };
            }

            public bool Warning => false;
            public string WarnMessage => "Converting from scalar to list";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // Only an exact List<from> target gets a List. IReadOnlyList<from> and from[] both get
            // the array, which satisfies either type.
            Type wrapperType = to == typeof(List<>).MakeGenericType(from) ? typeof(ScalarToListConverter<>) : typeof(ScalarToArrayConverter<>);
            Type genericWrapperType = wrapperType.MakeGenericType(from);
            ITypeConverter converter = Activator.CreateInstance(genericWrapperType) as ITypeConverter;
            return converter;
        }
    }

    public class ScalarToSpreadConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            Type spread = typeof(Spread<>).MakeGenericType(from);
            return to == spread;
        }

        private class ScalarToSpreadConverter<T> : ITypeConverter
        {
            /// <summary>
            /// The converter owns this spread and returns it from every call; SetScalar refills it
            /// in place.
            /// </summary>
            private Spread<T> array = new Spread<T>();
            public object Convert(object from)
            {
                array.SetScalar((T)from);

                return array;
            }

            public bool Warning => false;
            public string WarnMessage => "Converting from scalar to spread";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            Type genericWrapperType = typeof(ScalarToSpreadConverter<>).MakeGenericType(from);
            ITypeConverter converter = Activator.CreateInstance(genericWrapperType) as ITypeConverter;
            return converter;
        }
    }
}
