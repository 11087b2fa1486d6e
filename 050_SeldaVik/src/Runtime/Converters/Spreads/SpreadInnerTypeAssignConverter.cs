/*
 * Converts between spreads of reference-type items by casting each item. CanConvert picks the item
 * types out of both Spread<> types, and CreateConverter closes the nested generic converter over
 * them by reflection; the factory carries the Weak converter-factory priority. Each converter
 * refills and returns one output spread on every Convert.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ConverterFactoryPriority(TypeConverterFactoryPriority.Weak)]
    public class SpreadInnerTypeAssignConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            // Both sides must be constructed Spread<> types; a non-generic type or another generic
            // such as List<> is rejected before its arguments are read.
            if (!(from.IsGenericType_FixUWP() && to.IsGenericType_FixUWP() &&
                  from.GetGenericTypeDefinition() == typeof(Spread<>)
                  && to.GetGenericTypeDefinition() == typeof(Spread<>)))
            {
                return false;
            }
            Type fromInner = from.GetGenericArguments_FixUWP()[0];
            Type toInner = to.GetGenericArguments_FixUWP()[0];

            // Source items must be classes; the target may also be an interface, and IsCastable
            // must accept the pair.
            return fromInner.IsClass && toInner.IsClassOrInterface() && toInner.IsCastable(fromInner);

        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // No checks are repeated here, so the types should have passed CanConvert first.
            Type fromInner = from.GetGenericArguments_FixUWP()[0];
            Type toInner = to.GetGenericArguments_FixUWP()[0];

            Type converter = typeof(SpreadInnerTypeAssignConverter<,>).MakeGenericType(new Type[] { fromInner, toInner });
            return (ITypeConverter)Activator.CreateInstance(converter);
        }



        public class SpreadInnerTypeAssignConverter<TSource, TDest> : ITypeConverter
            where TSource : class
            where TDest : class
        {
            private Spread<TDest> outputSpread = new Spread<TDest>();

            public object Convert(object from)
            {
                var sp_from = (Spread<TSource>)from;

                outputSpread.SliceCount = sp_from.SliceCount;
                var fromBuffer = sp_from.Buffer;
                var outBuffer = outputSpread.Buffer;

                for (int i = 0; i < sp_from.SliceCount; i++)
                {
                    // as yields null for an item that is not a TDest, and a null item stays null.
                    outBuffer[i] = fromBuffer[i] as TDest;
                }

                return outputSpread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return "Cast converter"; }
            }
        }
    }
}
