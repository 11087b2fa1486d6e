/*
 * Reads each float of a Spread<float> as seconds and builds a Spread<TimeSpan>. The factory
 * matches only that exact pair; the converter reuses one output spread, so results are overwritten
 * by the next call.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadFloatToTimeSpanConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<float>) && to == typeof(Spread<TimeSpan>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadFloatToTimespanConverter();
        }

        private class SpreadFloatToTimespanConverter : ITypeConverter
        {
            private Spread<TimeSpan> outputSpread = new Spread<TimeSpan>();

            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;

                outputSpread.SliceCount = spFrom.SliceCount;

                var floatBuffer = spFrom.Buffer;
                var timespanBuffer = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // FromSeconds takes the float widened to double, so 1.5 gives one and a half
                    // seconds; NaN throws ArgumentException and values beyond the TimeSpan range
                    // throw OverflowException.
                    timespanBuffer[i] = TimeSpan.FromSeconds(floatBuffer[i]);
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
