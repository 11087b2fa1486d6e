/*
 * Tests a triangle against an axis-aligned box with the separating axis theorem. Intersects shifts
 * a copy of the triangle so the box centre is the origin, then checks thirteen axes with
 * IntersectsTriangleAabbSat: nine cross products of edge directions with the box axes, the three
 * box axes, and the triangle normal. It reports no intersection as soon as one axis separates the
 * two shapes.
 */
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Triangle3
    {
        public Vector3 p1, p2, p3;

        public bool Intersects(ref SharpDX.BoundingBox aabb)
        {
            // Works on a copy of this struct, so the stored vertices are not moved.
            var tri = this;

            // Move the triangle to the origin of the AABB
            tri.p1 -= aabb.Center();
            tri.p2 -= aabb.Center();
            tri.p3 -= aabb.Center();

            Vector3 aabbExtents = aabb.Size() * 0.5f;

            // Normals of test triangle edges
            var nt1 = Vector3.Normalize(tri.p2 - tri.p1);
            var nt2 = Vector3.Normalize(tri.p3 - tri.p2);
            var nt3 = Vector3.Normalize(tri.p1 - tri.p3);

            // Star axes cross-products between triangle edges and AABB axes

            var na1 = new Vector3(0, -nt1.Z, nt1.Y);
            var na2 = new Vector3(0, -nt2.Z, nt2.Y);
            var na3 = new Vector3(0, -nt3.Z, nt3.Y);

            var na4 = new Vector3(nt1.Z, 0, -nt1.X);
            var na5 = new Vector3(nt2.Z, 0, -nt2.X);
            var na6 = new Vector3(nt3.Z, 0, -nt3.X);

            var na7 = new Vector3(-nt1.Y, nt1.X, 0);
            var na8 = new Vector3(-nt2.Y, nt2.X, 0);
            var na9 = new Vector3(-nt3.Y, nt3.X, 0);
            // End star axes

            // Test axes
            var camw = new Vector3(1, 0, 0);
            var camh = new Vector3(0, 1, 0);
            var camd = new Vector3(0, 0, 1);

            // Triangle normal
            var ntri = Vector3.Cross(nt1, nt2);

            // Do all tests
            if (
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na1) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na2) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na3) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na4) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na5) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na6) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na7) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na8) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, na9) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, camw) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, camh) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, camd) ||
                !IntersectsTriangleAabbSat(tri.p1, tri.p2, tri.p3, aabbExtents, ntri)
               )
                return false;

            return true;
        }

        /// <summary>
        /// Compares the triangle's projection with the box's projected radius, the extents weighted
        /// by the absolute axis components; axes need no normalising since both sides scale alike.
        /// E.g. extents (1, 1, 1), axis (1, 0, 0), vertex X values 2, 3, 4: r = 1 and max(-4, 2) =
        /// 2 &gt; 1, so the axis separates. A gap equal to r counts as overlap.
        /// </summary>
        private bool IntersectsTriangleAabbSat(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 aabbExtents, Vector3 axis)
        {
            // Project all 3 vertices of the triangle onto the Seperating axis
            var p0 = Vector3.Dot(v0, axis);
            var p1 = Vector3.Dot(v1, axis);
            var p2 = Vector3.Dot(v2, axis);

            var r = aabbExtents.X * Math.Abs(Vector3.Dot(Vector3.Right, axis)) +
                aabbExtents.Y * Math.Abs(Vector3.Dot(Vector3.Up, axis)) +
                aabbExtents.Z * Math.Abs(Vector3.Dot(Vector3.ForwardLH, axis));

            var maxP = Math.Max(p0, Math.Max(p1, p2));
            var minP = Math.Min(p0, Math.Min(p1, p2));

            var max = Math.Max(-maxP, minP);

            return max <= r;
        }
    }
}
