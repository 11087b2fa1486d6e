/*
 * Supplies a converter from SharpDX RectangleF to ViewportF by passing the rectangle straight to
 * the ViewportF constructor. CanConvert accepts only that exact pair, and CreateConverter throws
 * for any other pair.
 */
using SeldaVik.Core;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Runtime.Converters
{
    public class RectangleToViewportConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(RectangleF) && to == typeof(ViewportF);
        }

        private class Converter : ITypeConverter
        {
            public object Convert(object from)
            {
                // Unboxing needs a boxed RectangleF exactly; any other boxed type throws
                // InvalidCastException.
                RectangleF rect = (RectangleF)from;

                return new ViewportF(rect);
            }

            public bool Warning => false;
            public string WarnMessage => "";
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            if (!CanConvert(from, to)) throw new InvalidOperationException("Can't create converter, please can CanConvert before");
            return new Converter();
        }
    }
}
