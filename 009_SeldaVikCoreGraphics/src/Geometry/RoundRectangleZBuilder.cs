using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// The RoundRectangle outline in XY given Depth along Z about DepthOffset: the front face at
    /// -Depth/2 facing -Z, the back face at +Depth/2 facing +Z (each filled or a border as
    /// EnableCenter says), and the wall joining the two outlines, its normals pointing out of the
    /// corner arcs. Triangles are wound so that their right-hand normal is the vertex normal.
    /// </summary>
    public class RoundRectangleZBuilder : IGeometryBuilder<RoundRectangleZ>
    {
        public PrimitiveInfo GetPrimitiveInfo(RoundRectangleZ descriptor)
        {
            int points = RoundRectangleBuilder.OutlineCount(descriptor.CornerResolution);
            var extent = descriptor.InnerRadius + new Vector2(descriptor.OuterRadius);
            float half = descriptor.Depth * 0.5f;
            var box = new BoundingBox(new Vector3(-extent.X, -extent.Y, descriptor.DepthOffset - half),
                new Vector3(extent.X, extent.Y, descriptor.DepthOffset + half));
            int faceVertices = descriptor.EnableCenter ? points + 1 : points * 2;
            int faceIndices = descriptor.EnableCenter ? points * 3 : points * 6;
            return new PrimitiveInfo(faceVertices * 2 + points * 2, faceIndices * 2 + points * 6, box);
        }

        public void Construct(RoundRectangleZ descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int res = descriptor.CornerResolution;
            var inner = descriptor.InnerRadius;
            float outer = descriptor.OuterRadius;
            var extent = inner + new Vector2(outer);
            float front = descriptor.DepthOffset - descriptor.Depth * 0.5f;
            float back = descriptor.DepthOffset + descriptor.Depth * 0.5f;
            Func<Vector2, Vector2> uv = p => new Vector2(0.5f + p.X / (2 * extent.X), 0.5f - p.Y / (2 * extent.Y));

            int index = 0;
            index += RoundRectangleBuilder.AppendFace(res, inner, outer, descriptor.EnableCenter, false, index,
                p => appendVertex(new Vector3(p.X, p.Y, front), new Vector3(0, 0, -1), uv(p)), appendTriangle);
            index += RoundRectangleBuilder.AppendFace(res, inner, outer, descriptor.EnableCenter, true, index,
                p => appendVertex(new Vector3(p.X, p.Y, back), new Vector3(0, 0, 1), uv(p)), appendTriangle);

            int points = RoundRectangleBuilder.OutlineCount(res);
            for (int i = 0; i < points; i++)
            {
                var p = RoundRectangleBuilder.OutlinePoint(res, inner, outer, i, out var centre);
                var normal = RoundRectangleBuilder.OutlinePoint(res, Vector2.Zero, 1, i, out _);
                float u = (float)i / points;
                appendVertex(new Vector3(p.X, p.Y, front), new Vector3(normal.X, normal.Y, 0), new Vector2(u, 0));
                appendVertex(new Vector3(p.X, p.Y, back), new Vector3(normal.X, normal.Y, 0), new Vector2(u, 1));
            }
            for (int i = 0; i < points; i++)
            {
                int a = index + i * 2;
                int b = index + (i + 1) % points * 2;
                appendTriangle(new Int3(a, b, a + 1));
                appendTriangle(new Int3(b, b + 1, a + 1));
            }
        }
    }
}
