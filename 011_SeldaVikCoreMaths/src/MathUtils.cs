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

        /// <summary>
        /// Interpolates across a square whose corners are p00 (0,0), p10 (1,0), p01 (0,1) and
        /// p11 (1,1): first along x on both edges, then along y between them.
        /// </summary>
        public static Vector2 BilinearInterpolation(Vector2 p00, Vector2 p10, Vector2 p01, Vector2 p11, float x, float y)
        {
            Vector2 bottom = Vector2.Lerp(p00, p10, x);
            Vector2 top = Vector2.Lerp(p01, p11, x);
            return Vector2.Lerp(bottom, top, y);
        }
    }
}
