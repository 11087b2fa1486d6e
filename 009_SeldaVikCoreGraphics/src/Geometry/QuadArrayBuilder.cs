using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// instanceCount copies of the quad QuadBuilder makes, all in the same place, each with its
    /// own four vertices, so that a shader tells them apart by their vertex or primitive id.
    /// </summary>
    public class QuadArrayBuilder : IGeometryBuilder<Quad>
    {
        public int instanceCount;

        public PrimitiveInfo GetPrimitiveInfo(Quad descriptor)
        {
            var one = new QuadBuilder().GetPrimitiveInfo(descriptor);
            return new PrimitiveInfo(4 * instanceCount, 6 * instanceCount, one.BoundingBox.Value);
        }

        public void Construct(Quad descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            var quad = new QuadBuilder();
            for (int k = 0; k < instanceCount; k++)
            {
                int offset = k * 4;
                quad.Construct(descriptor, appendVertex, t => appendTriangle(new Int3(t.X + offset, t.Y + offset, t.Z + offset)));
            }
        }
    }
}
