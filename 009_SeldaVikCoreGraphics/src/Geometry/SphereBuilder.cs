using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// The triangle form of the UV sphere: the vertices are those of SphereQuadBuilder, and each
    /// quad is split into two triangles along the diagonal from its first to its third corner.
    /// </summary>
    public class SphereBuilder : IGeometryBuilder<Sphere>
    {
        /// <summary>
        /// (ResolutionX+1) by (ResolutionY+1) vertices, and two triangles for each of the
        /// ResolutionX+1 quads of every band, the zero-width seam quad included.
        /// </summary>
        public PrimitiveInfo GetPrimitiveInfo(Sphere descriptor)
        {
            int vertexCount = (descriptor.ResolutionX + 1) * (descriptor.ResolutionY + 1);
            int indexCount = descriptor.ResolutionY * (descriptor.ResolutionX + 1) * 6;
            var extent = new Vector3(descriptor.Radius);
            return new PrimitiveInfo(vertexCount, indexCount, new BoundingBox(-extent, extent));
        }

        public void Construct(Sphere descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            new SphereQuadBuilder().Construct(descriptor, appendVertex, q =>
            {
                appendTriangle(new Int3(q.X, q.Y, q.Z));
                appendTriangle(new Int3(q.X, q.Z, q.W));
            });
        }
    }
}
