using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// The triangle form of the box: the 24 vertices of BoxQuadBuilder, each face split into two
    /// triangles along the diagonal from its first to its third corner.
    /// </summary>
    public class BoxBuilder : IGeometryBuilder<Box>
    {
        public PrimitiveInfo GetPrimitiveInfo(Box descriptor)
        {
            return new PrimitiveInfo(24, 36, new BoundingBox(descriptor.Size * -0.5f, descriptor.Size * 0.5f));
        }

        public void Construct(Box descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            new BoxQuadBuilder().Construct(descriptor, appendVertex, q =>
            {
                appendTriangle(new Int3(q.X, q.Y, q.Z));
                appendTriangle(new Int3(q.X, q.Z, q.W));
            });
        }
    }
}
