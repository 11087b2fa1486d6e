using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// The triangle form of the flat grid: the vertices are those of RectangleGridBuilder, and each
    /// cell is split into two triangles along the diagonal from its first to its third corner.
    /// </summary>
    public class GridBuilder : IGeometryBuilder<Grid>
    {
        readonly RectangleGridBuilder quadBuilder = new RectangleGridBuilder();

        public PrimitiveInfo GetPrimitiveInfo(Grid descriptor)
        {
            return quadBuilder.GetPrimitiveInfo(descriptor);
        }

        public void Construct(Grid descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            quadBuilder.Construct(descriptor, appendVertex, q => AppendQuad(q, appendTriangle));
        }

        /// <summary>
        /// Only the resolutions are read, so a Grid with just those set is enough.
        /// </summary>
        public void BuildIndices(Grid descriptor, Action<Int3> appendTriangle)
        {
            quadBuilder.BuildIndices(descriptor, q => AppendQuad(q, appendTriangle));
        }

        static void AppendQuad(Int4 quad, Action<Int3> appendTriangle)
        {
            appendTriangle(new Int3(quad.X, quad.Y, quad.Z));
            appendTriangle(new Int3(quad.X, quad.Z, quad.W));
        }
    }
}
