/*
 * Builds many copies of one origin-centered rectangle through caller callbacks; both methods size
 * it from the Quad descriptor, and Construct also uses PlaneAxis to pick the plane and the normal.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry.Quads
{
    using Vector2 = SharpDX.Vector2;
    using Vector3 = SharpDX.Vector3;
    using Int4 = SharpDX.Int4;
    using BoundingBox = SharpDX.BoundingBox;

    public class RectangleArrayBuilder
    {
        /// <summary>
        /// Describes one rectangle only, four vertices and four indices, with bounds in XY at zero
        /// depth; e.g. Size (2,4) gives (-1,-2,0) to (1,2,0).
        /// </summary>
        public PrimitiveInfo GetPrimitiveInfo(Quad settings)
        {
            var size = settings.Size;
            float halfWidth = 0.5f * size.X;
            float halfHeight = 0.5f * size.Y;

            var vertexCount = 4;
            var indexCount = vertexCount;

            var boundingBox = new BoundingBox(new Vector3(-halfWidth, -halfHeight, 0), new Vector3(halfWidth, halfHeight, 0));
            return new PrimitiveInfo(vertexCount, indexCount, boundingBox);
        }

        public void Construct(
            Quad descriptor,
            int instanceCount,
            Action<Vector3, Vector3, Vector2> appendVertex,
            Action<Int4> appendQuad)
        {
            var size = descriptor.Size;
            var axis = descriptor.PlaneAxis;
            float halfWidth = 0.5f * size.X;
            float halfHeight = 0.5f * size.Y;

            var normal = new Vector3(0, 0, -1);
            if (axis == PlaneAxis.XZ)
                normal = Vector3.Up;
            else if (axis == PlaneAxis.YZ)
                normal = Vector3.Right;

            var indexOffset = 0;
            // Each instance repeats the same positions and only shifts the indices: instanceCount
            // 3 yields quads (0,1,2,3), (4,5,6,7) and (8,9,10,11), and zero emits nothing.
            for (int i = 0; i < instanceCount; ++i)
            {               
                // Corners run counter-clockwise from the bottom-left in the 2D frame, with V
                // flipped so the bottom edge gets V=1.
                appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, -halfWidth, -halfHeight), normal, new Vector2(0, 1));
                appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, halfWidth, -halfHeight), normal, new Vector2(1, 1));
                appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, halfWidth, halfHeight), normal, new Vector2(1, 0));
                appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, -halfWidth, halfHeight), normal, new Vector2(0, 0));
                appendQuad(new Int4(indexOffset, indexOffset + 1, indexOffset + 2, indexOffset + 3));
                indexOffset += 4;
            }
        }
    }
}
