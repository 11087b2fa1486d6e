using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A cubic Bezier curve in 2D from From to To, pulled by Control1 and Control2. The indexer
    /// gives the four points in that order.
    /// </summary>
    public struct CubicBezierSegment2
    {
        public Vector2 From;
        public Vector2 Control1;
        public Vector2 Control2;
        public Vector2 To;

        public Vector2 this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return this.From;
                    case 1: return this.Control1;
                    case 2: return this.Control2;
                    case 3: return this.To;
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        /// <summary>
        /// Cuts the curve at t (de Casteljau): first runs From..t, second t..To, and together
        /// they trace the same curve.
        /// </summary>
        public void Split(float t, out CubicBezierSegment2 first, out CubicBezierSegment2 second)
        {
            Vector2 p01 = Vector2.Lerp(this.From, this.Control1, t);
            Vector2 p12 = Vector2.Lerp(this.Control1, this.Control2, t);
            Vector2 p23 = Vector2.Lerp(this.Control2, this.To, t);
            Vector2 p012 = Vector2.Lerp(p01, p12, t);
            Vector2 p123 = Vector2.Lerp(p12, p23, t);
            Vector2 middle = Vector2.Lerp(p012, p123, t);

            first = new CubicBezierSegment2 { From = this.From, Control1 = p01, Control2 = p012, To = middle };
            second = new CubicBezierSegment2 { From = middle, Control1 = p123, Control2 = p23, To = this.To };
        }
    }
}
