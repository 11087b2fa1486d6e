/*
 * Groups each four consecutive floats of a Spread<float> into one Color4. The factory matches only
 * Spread<float> to Spread<Color4> and builds a new converter per call; each converter keeps one
 * output spread, refills and returns it on every Convert, so earlier results are overwritten.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToColor4ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return to == typeof(Spread<Color4>) && from == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToColor4Converter();
        }

        private class SpreadFloatToColor4Converter : ITypeConverter
        {
            private Spread<Color4> outputSpread = new Spread<Color4>();

            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;

                // Rounds up: 10 floats give 2 full groups plus a remainder of 2, so count is 3.
                var count = spFrom.SliceCount / 4;
                var hasRest = (spFrom.SliceCount % 4) != 0;
                if (hasRest)
                    count++;
    
                outputSpread.SliceCount = count;

                var floatBuffer = spFrom.Buffer;
                var outputBuffer = outputSpread.Buffer;
                for (int i = 0; i < count-1; i++)
                {
                    outputBuffer[i] = new Color4(floatBuffer[i * 4], floatBuffer[i * 4 + 1], floatBuffer[i * 4 + 2], floatBuffer[i * 4 + 3]);
                }
    
                // With no input floats count is 0; returning here keeps lastIndex from becoming
                // -1.
                if (count == 0)
                    return outputSpread;

                int lastIndex = count - 1;
    
                // The loop stops one short, so the last color is built here through the indexers;
                // for 10 floats that reads indices 8 to 11.
                outputSpread[lastIndex] = new Color4(
                    spFrom[lastIndex * 4],
                    spFrom[lastIndex * 4 + 1],
                    spFrom[lastIndex * 4 + 2],
                    spFrom[lastIndex * 4 + 3]);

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
