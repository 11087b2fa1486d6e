/*
 * Groups each four consecutive floats of a Spread<float> into one Vector4. The factory matches
 * only Spread<float> to Spread<Vector4>; the converter keeps one output spread, refills it and
 * returns it on every call.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToVector4ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return to == typeof(Spread<Vector4>) && from == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToVector4Converter();
        }

        private class SpreadFloatToVector4Converter : ITypeConverter
        {
            private Spread<Vector4> spTo = new Spread<Vector4>();

            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;
                // Rounds up: 6 floats give count 2, and the last slice asks for indices 4 to 7.
                var count = spFrom.SliceCount / 4;

                if ((spFrom.SliceCount % 4) != 0)
                    count++;

                spTo.SliceCount = count;

                // Reads and writes go through the spreads' indexers, not their buffers; slice i
                // takes floats 4i to 4i+3.
                for (int i = 0; i < count; i++)
                {
                    spTo[i] = new Vector4(spFrom[i * 4], spFrom[i * 4 + 1], spFrom[i * 4 + 2], spFrom[i * 4 + 3]);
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
