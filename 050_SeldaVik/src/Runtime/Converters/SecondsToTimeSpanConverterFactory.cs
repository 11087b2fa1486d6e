/*
 * Turns a number of seconds, held as an int, float or double, into a TimeSpan. CreateConverter
 * picks one of three converters by source type, because each one must unbox to the exact boxed
 * type before it calls TimeSpan.FromSeconds. For example, a boxed double 1.5 yields a span of one
 * and a half seconds.
 */
using SeldaVik.Core;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class SecondsToTimeSpanConverterFactory : ITypeConverterFactory
    {
        private class IntSecondsToTimeSpanConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                // A boxed double or float here would throw InvalidCastException, which is why each
                // source type has its own converter.
                return TimeSpan.FromSeconds((int)from);
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        private class DoubleSecondsToTimeSpanConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                return TimeSpan.FromSeconds((double)from);
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        private class FloatSecondsToTimeSpanConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                // The float is widened to double for FromSeconds.
                return TimeSpan.FromSeconds((float)from);
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        public bool CanConvert(Type from, Type to)
        {
            return to == typeof(TimeSpan) && (from == typeof(float) || from == typeof(int) || from == typeof(double));
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            if (!CanConvert(from, to)) throw new InvalidOperationException("Can't create converter, please can CanConvert before");

            if (from == typeof(float)) return new FloatSecondsToTimeSpanConverter();
            if (from == typeof(double)) return new DoubleSecondsToTimeSpanConverter();
            if (from == typeof(int)) return new IntSecondsToTimeSpanConverter();

            // This line cannot be reached while CanConvert and the three checks above list the
            // same types, so adding a source type means updating both.
            throw new InvalidOperationException("Unknown error, create converter should have failed the test");
        }
    }
}
