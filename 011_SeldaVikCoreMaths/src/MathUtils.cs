using SharpDX;

namespace SeldaVik.Core.Maths
{
    public static class MathUtils
    {
        /// <summary>
        /// Point at t (0 to 1) on the cubic Bezier curve from p0 to p3 with control points p1, p2.
        /// </summary>
        public static Vector2 EvaluateBezier(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            var u = 1 - t;
            return (u * u * u) * p0 + (3 * u * u * t) * p1 + (3 * u * t * t) * p2 + (t * t * t) * p3;
        }
    }
}
