/*
 * Builds one SharpDX ViewportF from each RectangleF of a Spread<RectangleF>. The factory matches
 * only that pair and returns a new private converter per call, which refills and returns the same
 * output spread every time.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    public class SpreadRectangleToViewportConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from == typeof(Spread<RectangleF>) && to == typeof(Spread<ViewportF>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Converter();
        }

        private class Converter : ITypeConverter
        {
            private Spread<ViewportF> outputSpread = new Spread<ViewportF>();

            public object Convert(object from)
            {
                var spFrom = (Spread<RectangleF>)from;

                // Output mirrors the input's slice count, one viewport per rectangle.
                outputSpread.SliceCount = spFrom.SliceCount;


                var rectAray = spFrom.Buffer;
                var viewpArray = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // Uses the ViewportF constructor that takes the rectangle as its bounds.
                    viewpArray[i] = new ViewportF(rectAray[i]);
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
