/*
 * Computes axis-aligned bounds by seeding min and max with the first point, then widening them
 * with component-wise Min and Max over the rest. The array overload views a slice through
 * ArraySegment and reuses the list version.
 */
using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Smallest axis-aligned bounds holding every point of a list; an empty list gives empty
    /// bounds at the origin.
    /// </summary>
    public static class BoundsBuilders
    {
        public static BoundingBox BoundingBoxFromPointList(IReadOnlyList<Vector3> points)
        {
            if (points.Count == 0)
                return new BoundingBox();

            Vector3 min = points[0];
            Vector3 max = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                min = Vector3.Min(min, points[i]);
                max = Vector3.Max(max, points[i]);
            }
            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Bounds of points[start] through points[start + count - 1].
        /// </summary>
        public static void BoundingBoxFromPoints(Vector3[] points, int start, int count, out BoundingBox bounds)
        {
            // A count of zero or less skips the segment; otherwise ArraySegment throws when start
            // is negative or start + count runs past the array.
            bounds = count <= 0 ? new BoundingBox() : BoundingBoxFromPointList(new ArraySegment<Vector3>(points, start, count));
        }

        public static RectangleF BoundingRectangleFromPointList(IReadOnlyList<Vector2> points)
        {
            if (points.Count == 0)
                return new RectangleF();

            Vector2 min = points[0];
            Vector2 max = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                min = Vector2.Min(min, points[i]);
                max = Vector2.Max(max, points[i]);
            }
            // The rectangle is built as a position plus a size; for example, points (1, 5) and (4,
            // 2) give x 1, y 2, width 3 and height 3.
            return new RectangleF(min.X, min.Y, max.X - min.X, max.Y - min.Y);
        }
    }
}
