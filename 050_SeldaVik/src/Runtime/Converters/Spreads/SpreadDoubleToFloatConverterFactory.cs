/*
 * Narrows a Spread<double> to a Spread<float> element by element, writing into one output spread
 * owned by each converter.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadDoubleToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<double>) && to == typeof(Spread<float>);
        }

        private class SpreadDoubleToFloatConverter : ITypeConverter
        {
            private Spread<float> outputSpread = new Spread<float>();
            public object Convert(object from)
            {
                Spread<double> spreadDouble = (Spread<double>)from;
                // The output takes the input's slice count first, and the loop then runs over that
                // count.
                outputSpread.SliceCount = spreadDouble.SliceCount;

                double[] d = spreadDouble.Buffer;
                float[] f = outputSpread.Buffer;

                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // Each value rounds to the nearest float, and values beyond float's range
                    // become infinity.
                    f[i] = (float)d[i];
                }

                return outputSpread;
            }

            /// <summary>
            /// No warning is reported, even though WarnMessage carries text.
            /// </summary>
            public bool Warning => false;

            public string WarnMessage => "Converting from double to float";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadDoubleToFloatConverter();
        }
    }
}
