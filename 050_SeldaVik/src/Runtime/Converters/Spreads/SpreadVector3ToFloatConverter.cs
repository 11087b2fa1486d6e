/*
 * Flattens a Spread<Vector3> into a Spread<float>, writing X, Y then Z for each vector. The
 * factory matches only that pair; the converter refills and returns one output spread per call.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadVector3ToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<Vector3>) && to == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadVector3ToFloatConverter();
        }

        private class SpreadVector3ToFloatConverter : ITypeConverter
        {
            private Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spFrom = (Spread<Vector3>)from;

                // Three floats per vector, so 2 vectors need 6 slices.
                outputSpread.SliceCount = spFrom.SliceCount * 3;


                var vectorArray = spFrom.Buffer;
                var floatArray = outputSpread.Buffer;
                // Loops over the input count; vector i lands at 3i to 3i+2, so vectors 0 and 1
                // give X0, Y0, Z0, X1, Y1, Z1.
                for (int i = 0; i < spFrom.SliceCount; i++)
                {
                    Vector3 v = vectorArray[i];
                    floatArray[i * 3] = v.X;
                    floatArray[i * 3 + 1] = v.Y;
                    floatArray[i * 3 + 2] = v.Z;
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
