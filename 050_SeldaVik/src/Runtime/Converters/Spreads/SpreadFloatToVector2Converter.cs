/*
 * Pairs consecutive floats of a Spread<float> into Vector2 slices. The factory matches only
 * Spread<float> to Spread<Vector2>; the converter keeps one output spread, refills it and returns
 * it on every call.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToVector2ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return to == typeof(Spread<Vector2>) && from == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToVector2Converter();
        }

        private class SpreadFloatToVector2Converter : ITypeConverter
        {
            private Spread<Vector2> spTo = new Spread<Vector2>();

            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;

                // Rounds up: 5 floats give count 3, and the last slice asks for indices 4 and 5.
                var count = spFrom.SliceCount / 2;

                if ((spFrom.SliceCount % 2) != 0)
                    count++;

                spTo.SliceCount = count;

                // Reads and writes go through the spreads' indexers, not their buffers; slice i
                // takes floats 2i and 2i+1.
                for (int i = 0; i < count; i++)
                {
                    spTo[i] = new Vector2(spFrom[i * 2], spFrom[i * 2 + 1]);
                }

                return spTo;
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
