/*
 * Generates one rectangle centered on the origin: GetPrimitiveInfo reports its counts and bounds
 * from the Quad size, and Construct streams four vertices and a single quad through caller
 * callbacks, placing them in the plane that PlaneAxis selects.
 */
using SeldaVik.Core;
using System;

namespace SeldaVik.Core.Graphics.Geometry.Quads
{
    using Vector2 = SharpDX.Vector2;
    using Vector3 = SharpDX.Vector3;
    using Int4 = SharpDX.Int4;
    using BoundingBox = SharpDX.BoundingBox;

    public class RectangleQuadBuilder
    {
        /// <summary>
        /// Always reports four vertices and four indices, with bounds taken in XY at zero depth;
        /// e.g. Size (2,4) gives (-1,-2,0) to (1,2,0).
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
            Action<Vector3, Vector3, Vector2> appendVertex,
            Action<Int4> appendQuad)
        {
            var size = descriptor.Size;
            var axis = descriptor.PlaneAxis;
            float halfWidth = 0.5f * size.X;
            float halfHeight = 0.5f * size.Y;

            // XY keeps the default -Z normal, XZ uses Vector3.Up and YZ uses Vector3.Right.
            var normal = new Vector3(0, 0, -1);
            if (axis == PlaneAxis.XZ)
                normal = Vector3.Up;
            else if (axis == PlaneAxis.YZ)
                normal = Vector3.Right;

            appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, -halfWidth, -halfHeight), normal, new Vector2(0, 1));
            appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, halfWidth, -halfHeight), normal, new Vector2(1, 1));
            appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, halfWidth, halfHeight), normal, new Vector2(1, 0));
            appendVertex(PlaneAxisExtensionMethods.RemapFromXY(axis, -halfWidth, halfHeight), normal, new Vector2(0, 0));
            // Indices 0 to 3 refer to the four vertices just appended, in the order they were
            // appended.
            appendQuad(new Int4(0, 1, 2, 3));
        }
    }
}
