/*
 * Flattens a Spread<Vector4> into a Spread<float>, writing X, Y, Z then W for each vector. The
 * factory matches only that pair; the converter refills and returns one output spread per call.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadVector4ToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<Vector4>) && to == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadVector4ToFloatConverter();
        }

        private class SpreadVector4ToFloatConverter : ITypeConverter
        {
            private Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spFrom = (Spread<Vector4>)from;

                // Four floats per vector, so 2 vectors need 8 slices.
                outputSpread.SliceCount = spFrom.SliceCount * 4;


                var vectorArray = spFrom.Buffer;
                var floatArray = outputSpread.Buffer;
                // Loops over the input count; vector i lands at 4i to 4i+3, so vectors 0 and 1
                // give X0, Y0, Z0, W0, X1, Y1, Z1, W1.
                for (int i = 0; i < spFrom.SliceCount; i++)
                {
                    Vector4 v = vectorArray[i];
                    floatArray[i * 4] = v.X;
                    floatArray[i * 4 + 1] = v.Y;
                    floatArray[i * 4 + 2] = v.Z;
                    floatArray[i * 4 + 3] = v.W;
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
