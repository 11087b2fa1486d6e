/*
 * Thresholds a Spread<float> into a Spread<bool>, writing into one output spread reused by each
 * converter.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToBoolConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<float>) && to == typeof(Spread<bool>);
        }

        private class SpreadFloatToBoolConverter : ITypeConverter
        {
            private Spread<bool> outputSpread = new Spread<bool>();
            public object Convert(object from)
            {
                Spread<float> spreadFloat = (Spread<float>)from;
                // On each call, the output slice count is set to the input's before the buffers
                // are read.
                outputSpread.SliceCount = spreadFloat.SliceCount;

                float[] d = spreadFloat.Buffer;
                bool[] outputBool = outputSpread.Buffer;

                for (int i = 0; i < spreadFloat.SliceCount; i++)
                {
                    // A value of 0.5 or more is true; 0.49 is false, and NaN is false because the
                    // comparison fails.
                    outputBool[i] = d[i] >= 0.5f;
                }

                return outputSpread;
            }

            public bool Warning => false;

            public string WarnMessage => "";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToBoolConverter();
        }
    }
}
