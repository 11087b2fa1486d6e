using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A cubic Bezier curve from From to To, pulled by Control1 and Control2.
    /// </summary>
    public struct CubicBezierSegment3
    {
        public Vector3 From;
        public Vector3 Control1;
        public Vector3 Control2;
        public Vector3 To;
    }
}
