/*
 * Converts a Spread<int> to a Spread<float> slice by slice; the factory matches only that pair,
 * and each converter reuses one output spread across calls.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadIntToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<int>) && to == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadIntToFloatConverter();
        }

        private class SpreadIntToFloatConverter : ITypeConverter
        {
            private Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spFrom = (Spread<int>)from;
                // The loop reads its bound from the output, so sizing must come first.
                outputSpread.SliceCount = spFrom.SliceCount;

                var intBuffer= spFrom.Buffer;
                var floatBuffer = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // The implicit conversion rounds ints beyond 2^24 to the nearest float, so
                    // 16777217 becomes 16777216; Warning still reports false.
                    floatBuffer[i] = intBuffer[i];
                }

                return outputSpread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return ""; }
            }
        }
    }
}
