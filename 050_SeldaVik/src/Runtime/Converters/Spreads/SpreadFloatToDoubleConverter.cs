/*
 * Widens a Spread<float> to a Spread<double> slice by slice. The factory matches only that exact
 * pair and builds a new converter per call; the converter reuses one output spread, so each
 * Convert returns the same object with new contents.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToDoubleConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<float>) && to == typeof(Spread<double>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToDoubleConverter();
        }

        private class SpreadFloatToDoubleConverter : ITypeConverter
        {
            private Spread<double> outputSpread = new Spread<double>();

            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;

                // Output takes the input's slice count, so the loop covers every input slice once.
                outputSpread.SliceCount = spFrom.SliceCount;

                var floatBuffer = spFrom.Buffer;
                var doubleBuffer = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // Widening keeps every float value exactly.
                    doubleBuffer[i] = floatBuffer[i];
                }

                return outputSpread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return "Converting from double to float"; }
            }
        }
    }
}
