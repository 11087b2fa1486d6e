/*
 * Converts a Spread<Color4> into a Spread<Vector4> of the same length, applying the explicit
 * Color4-to-Vector4 cast to each element.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadColor4ToVector4ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<Color4>) && to == typeof(Spread<Vector4>);
        }

        private class SpreadColor4ToVector4Converter : ITypeConverter
        {
            /// <summary>
            /// The output is shared: every call resizes and refills this spread and returns it.
            /// </summary>
            Spread<Vector4> spf = new Spread<Vector4>();
            public object Convert(object from)
            {
                Spread<Color4> sc4 = (Spread<Color4>)from;
                spf.SliceCount = sc4.SliceCount;
                // Reads and writes go through the spread indexers rather than the raw buffers.
                for (int i = 0; i < spf.SliceCount; i++)
                    spf[i] = (Vector4)sc4[i];

                return spf;
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadColor4ToVector4Converter();
        }
    }
}
