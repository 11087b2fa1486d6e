/*
 * Flattens a Spread<Vector2> into a Spread<float>, writing X then Y for each vector. The factory
 * matches only that pair; the converter refills and returns one output spread per call.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadVector2ToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<Vector2>) && to == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadVector2ToFloatConverter();
        }

        private class SpreadVector2ToFloatConverter : ITypeConverter
        {
            private Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spFrom = (Spread<Vector2>)from;

                // Two floats per vector, so 3 vectors need 6 slices.
                outputSpread.SliceCount = spFrom.SliceCount * 2;


                var vectorArray = spFrom.Buffer;
                var floatArray = outputSpread.Buffer;
                // Loops over the input count; vector i lands at 2i and 2i+1, so vectors 0 to 2
                // give X0, Y0, X1, Y1, X2, Y2.
                for (int i = 0; i < spFrom.SliceCount; i++)
                {
                    Vector2 v = vectorArray[i];
                    floatArray[i * 2] = v.X;
                    floatArray[i * 2 + 1] = v.Y;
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
