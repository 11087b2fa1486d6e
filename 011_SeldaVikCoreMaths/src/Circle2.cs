/*
 * Represents a 2D circle with inclusive point containment and a conversion to a transform matrix.
 */
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Core.Maths
{
    public struct Circle2
    {
        public Vector2 Center;
        public float Radius;

        public Circle2(Vector2 center, float radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        public Circle2(float x, float y, float radius)
        {
            this.Center.X = x;
            this.Center.Y = y;
            this.Radius = radius;
        }

        public bool Contains(ref Vector2 point)
        {
            // Compares squared distances to skip a square root. Points exactly on the edge count
            // as inside.
            return Vector2.DistanceSquared(point, this.Center) <= Radius * Radius;
        }

        public bool Contains(Vector2 point)
        {
            return this.Contains(ref point);
        }

        public static explicit operator SharpDX.Matrix(Circle2 circle)
        {
            // Scales X and Y by the radius, leaves Z unchanged, then moves to the centre, so a
            // unit circle becomes this circle. Radius 2 at (3,4) maps (1,0) to (5,4).
            return SharpDX.Matrix.Scaling(circle.Radius, circle.Radius, 1) * Matrix.Translation(circle.Center.X, circle.Center.Y, 0);
        }

    }

}
