using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A quadratic Bezier curve from From to To, pulled by Control.
    /// </summary>
    public struct QuadraticBezierSegment3
    {
        public Vector3 From;
        public Vector3 Control;
        public Vector3 To;
    }
}
