using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A quadratic Bezier curve from From to To, pulled by Control.
    /// </summary>
    public struct QuadraticBezierSegment2
    {
        public Vector2 From;
        public Vector2 Control;
        public Vector2 To;
    }
}
