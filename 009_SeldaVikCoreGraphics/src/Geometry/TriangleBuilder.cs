/*
 * Builds one flat triangle from the descriptor's three points, reporting three vertices, three
 * indices and their bounding box before appending them.
 */
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// One triangle through P1, P2 and P3 in that order; the normal is their right-hand normal.
    /// </summary>
    public class TriangleBuilder : IGeometryBuilder<Triangle>
    {
        public PrimitiveInfo GetPrimitiveInfo(Triangle descriptor)
        {
            return new PrimitiveInfo(3, 3, BoundingBox.FromPoints(new[] { descriptor.P1, descriptor.P2, descriptor.P3 }));
        }

        public void Construct(Triangle descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var normal = Vector3.Normalize(Vector3.Cross(descriptor.P2 - descriptor.P1, descriptor.P3 - descriptor.P1));
            // The texture puts P1 and P2 at its bottom corners and P3 at the top middle.
            appendVertex(descriptor.P1, normal, new Vector2(0, 1));
            appendVertex(descriptor.P2, normal, new Vector2(1, 1));
            appendVertex(descriptor.P3, normal, new Vector2(0.5f, 0));
            // The indices start at zero because this builder appends only its own three vertices.
            appendTriangle(new Int3(0, 1, 2));
        }
    }
}
