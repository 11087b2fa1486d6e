/*
 * Turns a read-only list into one of its elements. CanConvert accepts a source type that
 * IsCastable finds compatible with IReadOnlyList of the target type. CreateConverter then uses
 * reflection to close the private Converter class over that target type and passes it the
 * parameter factory. Each converter owns an integer parameter named "Index", which starts at 0 and
 * chooses the element to return.
 */
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Converters
{
    [SeldaVik.Core.Attributes.Ignore]
    public class ReadOnlyListToScalarConverterFactory : ITypeConverterFactory
    {
        readonly IParameterFactory parameterFactory;

        public ReadOnlyListToScalarConverterFactory(IParameterFactory parameterFactory)
        {
            if (parameterFactory == null)
                throw new ArgumentNullException("parameterfactory");

            this.parameterFactory = parameterFactory;
        }

        public bool CanConvert(Type from, Type to)
        {
            // For to = int this builds IReadOnlyList<int>, and IsCastable then tests that type
            // against from.
            Type readOnlyList = typeof(IReadOnlyList<>).MakeGenericType(to);
            return readOnlyList.IsCastable(from);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // CanConvert is checked again, so an unsupported pair throws here instead of failing
            // inside reflection.
            if (!CanConvert(from, to))
                throw new InvalidOperationException("Cannot create converter, CanConvert has not been called to verify that this converter is valid");

            Type converter = typeof(Converter<>).MakeGenericType(to);
            // The parameter factory is the only constructor argument, which matches Converter's
            // one public constructor.
            ITypeConverter result = Activator.CreateInstance(converter, parameterFactory) as ITypeConverter;

            return result;
        }

        private class Converter<T> : IConfigurableTypeConverter
        {
            private IParameter<int> index;

            public Converter(IParameterFactory parameterFactory)
            {
                index = parameterFactory.Create<int>("Index");
                index.Value = 0;
            }

            public object Convert(object from)
            {
                IReadOnlyList<T> listObject = (IReadOnlyList<T>)from;

                // A null input passes the cast as null, so a null or empty list yields default(T),
                // for example 0 when T is int.
                if (listObject == null || listObject.Count == 0)
                    return default(T);
                else
                {
                    int clampedIndex = SeldaVik.Core.Utilities.InfiniteModIndexer(index.Value, listObject.Count);
                    return listObject[clampedIndex];
                }            
            }

            /// <summary>
            /// The warning flag is always false, so the fixed message is reported with the flag
            /// off.
            /// </summary>
            public bool Warning
            {
                get
                {
                    return false;
                }
            }

            public string WarnMessage
            {
                get
                {
                    return "Array to scalar";
                }
            }

            public IEnumerable<IParameter> Parameters
            {
                get
                {
                    yield return index;
                }
            }
        }
    }
}
