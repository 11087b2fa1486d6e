/*
 * Flattens a Spread<Color4> into a Spread<float> with four floats per color, writing into one
 * output spread reused by each converter.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadColor4ToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<Color4>) && to == typeof(Spread<float>);
        }

        private class SpreadColor4ToFloatConverter : ITypeConverter
        {
            /// <summary>
            /// This spread is returned from every call, so earlier results are overwritten in
            /// place.
            /// </summary>
            Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                Spread<Color4> spreadC4 = (Spread<Color4>)from;
                // For example, 3 colors give 12 floats.
                outputSpread.SliceCount = spreadC4.SliceCount * 4;

                Color4[] c4Buffer = spreadC4.Buffer;
                float[] floatBuffer = outputSpread.Buffer;

                // Color i occupies floats 4i to 4i+3 in red, green, blue, alpha order; for i = 1
                // that is indices 4 through 7.
                for (int i = 0; i < spreadC4.SliceCount; i++)
                {
                    Color4 c = c4Buffer[i];
                    floatBuffer[i * 4] = c.Red;
                    floatBuffer[i * 4 + 1] = c.Green;
                    floatBuffer[i * 4 + 2] = c.Blue;
                    floatBuffer[i * 4 + 3] = c.Alpha;
                }

                return outputSpread;
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadColor4ToFloatConverter();
        }
    }
}
