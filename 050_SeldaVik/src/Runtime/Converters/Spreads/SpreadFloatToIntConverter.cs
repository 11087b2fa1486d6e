/*
 * Truncates each float of a Spread<float> into an int of a Spread<int>. The factory matches only
 * that exact pair; each converter reuses one output spread across calls and reports Warning as
 * true.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToIntConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<float>) && to == typeof(Spread<int>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToIntConverter();
        }

        private class SpreadFloatToIntConverter : ITypeConverter
        {
            private Spread<int> outputSpread = new Spread<int>();

            public object Convert(object from)
            {
                // A null input yields a one-slice spread holding 0 instead of an exception.
                if (from == null)
                {
                    outputSpread.SliceCount = 1;
                    outputSpread[0] = 0;
                    return outputSpread;
                }
                
                var spFrom = (Spread<float>)from;
                // The loop bound is read back from the output, so the count must be set before the
                // loop.
                outputSpread.SliceCount = spFrom.SliceCount;

                var floatBuffer = spFrom.Buffer;
                var intBuffer= outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // The cast drops the fraction toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                    intBuffer[i] = (int)floatBuffer[i];
                }
                return outputSpread;
            }

            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Converting from int to float, possible loss of data"; }
            }
        }
    }
}
