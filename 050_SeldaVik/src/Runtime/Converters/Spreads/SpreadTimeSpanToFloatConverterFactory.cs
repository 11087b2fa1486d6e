/*
 * Turns each TimeSpan of a Spread<TimeSpan> into its length in seconds as a float. The factory
 * matches only that pair; the converter refills and returns one output spread on every call.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadTimeSpanToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<TimeSpan>) && to == typeof(Spread<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Converter();
        }

        private class Converter : ITypeConverter
        {
            private Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spFrom = (Spread<TimeSpan>)from;

                // Same slice count in and out, one float per TimeSpan.
                outputSpread.SliceCount = spFrom.SliceCount;

                var timespanBuffer = spFrom.Buffer;
                var floatBuffer = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // TotalSeconds is a double narrowed to float: 90 minutes gives 5400 and -500
                    // milliseconds gives -0.5.
                    floatBuffer[i] = (float)timespanBuffer[i].TotalSeconds;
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
