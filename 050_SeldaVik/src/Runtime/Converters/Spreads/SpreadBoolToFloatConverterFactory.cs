/*
 * Maps a Spread<bool> to a Spread<float> element by element, with true as 1 and false as 0.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadBoolToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<bool>) && to == typeof(Spread<float>);
        }

        private class SpreadBoolToFloatConverter : ITypeConverter
        {
            /// <summary>
            /// Each converter has one output spread, refilled and returned on every call, so an
            /// earlier result is overwritten.
            /// </summary>
            Spread<float> spf = new Spread<float>();
            public object Convert(object from)
            {
                Spread<bool> sb = (Spread<bool>)from;
                // The slice count is copied before the buffers are fetched, and the loop indexes
                // both buffers up to that count.
                spf.SliceCount = sb.SliceCount;
                bool[] bb = sb.Buffer;
                float[] fb = spf.Buffer;
                for (int i = 0; i < spf.SliceCount; i++)
                    fb[i] = bb[i] ? 1.0f : 0.0f;

                return spf;
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadBoolToFloatConverter();
        }
    }
}
