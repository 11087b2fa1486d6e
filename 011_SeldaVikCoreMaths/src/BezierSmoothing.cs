/*
 * Computes the two Bezier control handles around a curve point from its neighbours, for float,
 * Vector2 and Vector3 points. Each overload chooses a branch by which neighbour is present: a
 * start point with only a right neighbour, an end point with only a left one, or an interior point
 * with both. scale sets how far the handles reach toward the neighbours.
 */
using SharpDX;
using System;

namespace SeldaVik.Core.Maths
{
    public static class BezierSmoothing
    {
        /// <summary>
        /// Having both neighbours null is not handled: the first branch reads right.Value and
        /// throws InvalidOperationException.
        /// </summary>
        public static Tuple<float, float> Smooth(float current, float? left, float? right, float scale = 1f)
        {
            if (!left.HasValue)
            {
                float i = current;
                float n = right.Value - i;
                // With no left neighbour, the first handle is the point itself and the second
                // moves scale of the way toward right; current 2, right 6 and scale 0.5 give (2,
                // 4).
                float o = i + scale * n;
                return new Tuple<float, float>(i, o);
            }
            else if (!right.HasValue)
            {
                float p = left.Value;

                float j = current;

                float q = j - p;

                float r = j - scale * q;

                return new Tuple<float, float>(r, p);
            }
            else
            {
                float j = left.Value;

                float k = current;

                float l = right.Value;

                // Interior float case: left 0, current 2, right 6 and scale 0.5 give handles (1,
                // 4), each pulled toward its own neighbour.
                float p = k - scale * (k - j);

                float n = k + scale * (l - k);

                return new Tuple<float, float>(p, n);
            }
        }

        public static Tuple<Vector2, Vector2> Smooth(Vector2 current, Vector2? left, Vector2? right, float scale = 1f)
        {
            if (!left.HasValue)
            {
                Vector2 i = current;

                Vector2 n = right.Value - i;

                Vector2 o = i + scale * n;

                return new Tuple<Vector2, Vector2>(i, o);
            }
            else if (!right.HasValue)
            {
                Vector2 p = left.Value;

                Vector2 j = current;

                Vector2 q = j - p;

                Vector2 r = j - scale * q;

                return new Tuple<Vector2, Vector2>(r, p);
            }
            else
            {
                Vector2 j = left.Value;

                Vector2 k = current;

                Vector2 l = right.Value;

                // Both handles lie on the line through current parallel to right minus left, so
                // the curve's tangent stays continuous at this point. Each handle's length is
                // scale times the distance to its own neighbour.
                Vector2 direction = l - j;
                direction.Normalize();
                Vector2 h = direction;

                // Example: left (0,0), current (1,1), right (2,0) and scale 0.5 give direction
                // (1,0) and both distances about 1.414, so the handles are about (0.293, 1) and
                // (1.707, 1).
                Vector2 p = k - scale * h * (k - j).Length();

                Vector2 n = k + scale * h * (l - k).Length();

                return new Tuple<Vector2, Vector2>(p, n);
            }
        }

        public static Tuple<Vector3, Vector3> Smooth(Vector3 current, Vector3? left, Vector3? right, float scale = 1f)
        {
            if (!left.HasValue)
            {
                Vector3 i = current;

                Vector3 n = right.Value - i;

                Vector3 o = i + scale * n;

                return new Tuple<Vector3, Vector3>(i, o);
            }
            else if (!right.HasValue)
            {
                Vector3 p = left.Value;

                Vector3 j = current;

                Vector3 q = j - p;

                Vector3 r = j - scale * q;

                return new Tuple<Vector3, Vector3>(r, p);
            }
            else
            {
                Vector3 j = left.Value;

                Vector3 k = current;

                Vector3 l = right.Value;

                // Same construction as the Vector2 overload, with the direction taken in 3D.
                Vector3 direction = l - j;
                direction.Normalize();
                Vector3 h = direction;

                Vector3 p = k - scale * h * (k - j).Length();

                Vector3 n = k + scale * h * (l - k).Length();

                return new Tuple<Vector3, Vector3>(p, n);
            }
        }

    }
}
