/*
 * Turns a TimeSpan into its total seconds as a float or a double. CreateConverter chooses the
 * converter by target type and throws for any pair that CanConvert rejects.
 */
using SeldaVik.Core;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class TimeSpanToSecondsConverterFactory : ITypeConverterFactory
    {
        private class TimeSpanToSecondsFloatConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                // Fractions are kept, so 90.5 seconds gives 90.5. Past 2^24 seconds, a float can
                // no longer hold every whole-second value exactly.
                return (float)((TimeSpan)from).TotalSeconds;
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        private class TimeSpanToSecondsDoubleConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                return ((TimeSpan)from).TotalSeconds;
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(TimeSpan) && (to == typeof(float) || to == typeof(double));
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            if (!CanConvert(from, to)) throw new InvalidOperationException("Can't create converter, please can CanConvert before");

            if (to == typeof(float)) return new TimeSpanToSecondsFloatConverter();
            if (to == typeof(double)) return new TimeSpanToSecondsDoubleConverter();

            // Reached only if CanConvert and these checks drift apart.
            throw new InvalidOperationException("Unknown error, create converter should have failed the test");
        }
    }
}
