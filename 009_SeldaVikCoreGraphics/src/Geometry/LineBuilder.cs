/*
 * Emits wireframe geometry through caller-supplied callbacks: vertices are pushed first, then
 * segments or strips that refer to them by the order they arrived in, counting from zero.
 * BoxLineBuilder scales unit-cube corner signs by half the box size into eight corners joined by
 * twelve edges. Sphere3AxsiBuilder turns one sampled circle into three orthogonal rings, each
 * given its own index strip.
 */
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class BoxLineBuilder : IGeometryLineBuilder<Box>
    {
        /// <summary>
        /// Unit-cube corners with coordinates of ±1; front is +Z and back is -Z.
        /// </summary>
        private static Vector3 BottomLeftFront => new Vector3(-1.0f, -1.0f, 1.0f);
		private static Vector3 BottomRightFront => new Vector3(1.0f, -1.0f, 1.0f);
		private static Vector3 TopRightFront => new Vector3(1.0f, 1.0f, 1.0f);
		private static Vector3 TopLeftFront => new Vector3(-1.0f, 1.0f, 1.0f);

		private static Vector3 BottomLeftBack => new Vector3(-1.0f, -1.0f, -1.0f);
		private static Vector3 BottomRightBack => new Vector3(1.0f, -1.0f, -1.0f);
		private static Vector3 TopRightBack => new Vector3(1.0f, 1.0f, -1.0f);
		private static Vector3 TopLeftBack => new Vector3(-1.0f, 1.0f, -1.0f);

		public PrimitiveInfo GetPrimitiveInfo(Box descriptor)
        {
            // Bounds are centred on the origin and reach half the size on each side.
            return new PrimitiveInfo(24, 24, new BoundingBox(descriptor.Size * -0.5f, descriptor.Size * 0.5f));
        }

        public void Construct(Box descriptor, Action<Vector3> appendVertex, Action<int, int> appendSegment)
        {
			var vertexData = descriptor.Size * 0.5f;

			// Indices 0-3 are the front corners counterclockwise from bottom left as seen from +Z,
			// and 4-7 the back corners in the same order, so back corner k+4 sits behind front
			// corner k.
			appendVertex(BottomLeftFront * vertexData);
			appendVertex(BottomRightFront * vertexData);
			appendVertex(TopRightFront * vertexData);
			appendVertex(TopLeftFront * vertexData);

			appendVertex(BottomLeftBack * vertexData);
			appendVertex(BottomRightBack * vertexData);
			appendVertex(TopRightBack * vertexData);
			appendVertex(TopLeftBack * vertexData);

			// Front loop first, then back loop, then four edges joining each front corner to its
			// back twin.
			appendSegment(0, 1); appendSegment(0, 3);
			appendSegment(1, 2); appendSegment(2, 3);

			appendSegment(4, 5); appendSegment(4, 7);
			appendSegment(5, 6); appendSegment(6, 7);

			appendSegment(0, 4);
			appendSegment(1, 5);

			appendSegment(2, 6);
			appendSegment(3, 7);
		}
    }

    public class Sphere3AxsiBuilder : IGeometryLineStripBuilder<Sphere>
    {
        public void Construct(Sphere descriptor, Action<Vector3, Vector3, float> appendVertex, Action<int[]> appendStrip)
        {
            int resX = descriptor.ResolutionX;

            Vector3[] branch = new Vector3[resX];
            // Only the X and Z of each generated point are read; the two later loops swizzle them
            // into the XY and YZ planes.
            CircleGenerator.GenerateXZ(branch, Vector3.Zero, descriptor.Radius * 2, 1, 1);

            for (int j = 0; j < branch.Length; j++)
            {
                // The third argument runs from 0 up to (resX-1)/resX around each ring.
                appendVertex(branch[j], Vector3.Zero, (float)j / resX);
            }
            for (int j = 0; j < branch.Length; j++)
            {
                appendVertex(new Vector3(branch[j].X, branch[j].Z, 0), Vector3.Zero, (float)j / resX);
            }
            for (int j = 0; j < branch.Length; j++)
            {
                appendVertex(new Vector3(0, branch[j].X, branch[j].Z), Vector3.Zero, (float)j / resX);
            }

            // The same array is refilled and passed to all three appendStrip calls, so a callee
            // that keeps it must copy it first. Ring k uses indices k*resX through k*resX+resX-1;
            // with resX 16 the second ring is 16..31.
            int[] indices = new int[resX];
            for (int j = 0; j < resX; j++)
            {
                indices[j] = j;
            }
            appendStrip(indices);

            for (int j = 0; j < resX; j++)
            { 
                indices[j] = j + resX;
            }
            appendStrip(indices);

            for (int j = 0; j < resX; j++)
            {
                indices[j] = j + (resX * 2);
            }
            appendStrip(indices);
        }
    }
}
