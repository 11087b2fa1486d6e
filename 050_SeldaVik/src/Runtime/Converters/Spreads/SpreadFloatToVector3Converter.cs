/*
 * Groups each three consecutive floats of a Spread<float> into one Vector3. The factory matches
 * only Spread<float> to Spread<Vector3>; the converter keeps one output spread, refills it and
 * returns it on every call.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToVector3ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return to == typeof(Spread<Vector3>) && from == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToVector3Converter();
        }

        private class SpreadFloatToVector3Converter : ITypeConverter
        {
            private Spread<Vector3> spTo = new Spread<Vector3>();

            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;

                // Rounds up: 7 floats give count 3, and the last slice asks for indices 6 to 8.
                var count = spFrom.SliceCount / 3;

                if ((spFrom.SliceCount % 3) != 0)
                    count++;

                spTo.SliceCount = count;

                // Reads and writes go through the spreads' indexers, not their buffers; slice i
                // takes floats 3i to 3i+2.
                for (int i = 0; i < count; i++)
                {
                    spTo[i] = new Vector3(spFrom[i * 3], spFrom[i * 3 + 1], spFrom[i * 3 + 2]);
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
