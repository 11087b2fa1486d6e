/*
 * Builds quad-faced meshes for a box, a cylinder, a flat grid and a UV sphere, pushing each vertex
 * as position, normal and texture coordinate through appendVertex and each face as four indices
 * through appendFace or appendQuad. Indices number vertices in the order they were appended,
 * starting at zero. RectangleGridBuilder also exposes its sizing, index and UV steps as separate
 * calls, and its Construct reuses BuildIndices for the faces.
 */
using SeldaVik.Core.Maths;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class BoxQuadBuilder
    {
		private static Vector3 BottomLeftFront => new Vector3(-1.0f, -1.0f, 1.0f);
		private static Vector3 BottomRightFront => new Vector3(1.0f, -1.0f, 1.0f);
		private static Vector3 TopRightFront => new Vector3(1.0f, 1.0f, 1.0f);
		private static Vector3 TopLeftFront => new Vector3(-1.0f, 1.0f, 1.0f);

		private static Vector3 BottomLeftBack => new Vector3(-1.0f, -1.0f, -1.0f);
		private static Vector3 BottomRightBack => new Vector3(1.0f, -1.0f, -1.0f);
		private static Vector3 TopRightBack => new Vector3(1.0f, 1.0f, -1.0f);
		private static Vector3 TopLeftBack => new Vector3(-1.0f, 1.0f, -1.0f);

		/// <summary>
		/// Corner UVs in the order each face's four vertices are appended, starting at (1,1) and
		/// going round to (1,0).
		/// </summary>
		private static Vector2[] QuadUvLayout = new Vector2[] { new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 0) };

		/// <summary>
		/// Each of the six faces gets four vertices of its own, 24 in all, so normals and UVs stay
		/// flat per face instead of being shared at corners; face k uses indices 4k..4k+3.
		/// </summary>
		public void Construct(Box descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendFace)
        {
            // Half extents; the sign vectors are multiplied by this component-wise, so size
            // (2,4,6) turns BottomLeftFront into (-1,-2,3).
            var vData = descriptor.Size * 0.5f;

			appendVertex(BottomLeftFront * vData, Vector3.UnitZ, QuadUvLayout[0]);
			appendVertex(BottomRightFront * vData, Vector3.UnitZ, QuadUvLayout[1]);
			appendVertex(TopRightFront * vData, Vector3.UnitZ, QuadUvLayout[2]);
			appendVertex(TopLeftFront * vData, Vector3.UnitZ, QuadUvLayout[3]);
			appendFace(new Int4(0, 1, 2, 3));

			// The back face lists right before left so that, seen from -Z, its corners turn the
			// same way as the front face's do seen from +Z.
			appendVertex(BottomRightBack * vData, -Vector3.UnitZ, QuadUvLayout[0]);
			appendVertex(BottomLeftBack * vData, -Vector3.UnitZ, QuadUvLayout[1]);
			appendVertex(TopLeftBack * vData, -Vector3.UnitZ, QuadUvLayout[2]);
			appendVertex(TopRightBack * vData, -Vector3.UnitZ, QuadUvLayout[3]);
			appendFace(new Int4(4, 5, 6, 7));

			appendVertex(BottomRightFront * vData, Vector3.UnitX, QuadUvLayout[0]);
			appendVertex(BottomRightBack * vData, Vector3.UnitX, QuadUvLayout[1]);
			appendVertex(TopRightBack * vData, Vector3.UnitX, QuadUvLayout[2]);
			appendVertex(TopRightFront * vData, Vector3.UnitX, QuadUvLayout[3]);
			appendFace(new Int4(8, 9, 10, 11));

			appendVertex(BottomLeftBack * vData, -Vector3.UnitX, QuadUvLayout[0]);
			appendVertex(BottomLeftFront * vData, -Vector3.UnitX, QuadUvLayout[1]);
			appendVertex(TopLeftFront * vData, -Vector3.UnitX, QuadUvLayout[2]);
			appendVertex(TopLeftBack * vData, -Vector3.UnitX, QuadUvLayout[3]);
			appendFace(new Int4(12, 13, 14, 15));

			appendVertex(TopLeftFront * vData, Vector3.UnitY, QuadUvLayout[0]);
			appendVertex(TopRightFront * vData, Vector3.UnitY, QuadUvLayout[1]);
			appendVertex(TopRightBack * vData, Vector3.UnitY, QuadUvLayout[2]);
			appendVertex(TopLeftBack * vData, Vector3.UnitY, QuadUvLayout[3]);
			appendFace(new Int4(16, 17, 18, 19));

			appendVertex(BottomLeftBack * vData, -Vector3.UnitY, QuadUvLayout[0]);
			appendVertex(BottomRightBack * vData, -Vector3.UnitY, QuadUvLayout[1]);
			appendVertex(BottomRightFront * vData, -Vector3.UnitY, QuadUvLayout[2]);
			appendVertex(BottomLeftFront * vData, -Vector3.UnitY, QuadUvLayout[3]);
			appendFace(new Int4(20, 21, 22, 23));
		}
    }

    public class CylinderQuadBuilder
    {
        public void Construct(Cylinder settings, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendFace)
        {
			float r1 = settings.Radius1;
			float r2 = settings.Radius2;
			float cycles = settings.Cycles;
			float length = settings.Length;
			int resX = settings.ResolutionX;
			int resY = settings.ResolutionY;
			Axis axis = settings.Axis;

			float imax = resY;

			// The first ring sits at Offset, or at Offset - length/2 when Center is set, so a
			// centred cylinder of length 4 with no offset spans -2..2 along its axis.
			float initY = (settings.Center ? -length * 0.5f : 0f) + settings.Offset;
			// Ring spacing; resY bands need resY+1 rings.
			float s = (float)length / resY;
			float Y = initY;
			float lastX = 0;
			// Angular step between the resX vertices of a ring; with Cycles 1 and resX 4 it is
			// π/2, giving vertices at 0, π/2, π and 3π/2.
			float angle = (float)(2 * Math.PI * cycles / resX);

			float imax1 = resY;
			int imax2 = resX;

			int counter = 0;

			for (int j = 0; j < resY + 1; j++)
			{
				// Radius blends from Radius1 at the first ring to Radius2 at the last.
				float lerp = j / (float)imax;
				float cR = MathUtil.Lerp(r1, r2, lerp);

				for (int i = 0; i < resX; i++)
				{
					// u grows across the ring without reaching 1; v falls from 1 at the first ring
					// to 0 at the last.
					Vector2 uv = new Vector2(i / (float)imax2, 1.0f - j / imax1);

					// A zero radius collapses the ring to one point on the axis, repeated resX
					// times, while its normal still points outward along the current angle.
					if (cR == 0)
					{
						float x = (float)Math.Cos(lastX);
						float z = (float)Math.Sin(lastX);
						Vector3 normal = Vector3.Normalize(new Vector3(x, 0, z));

						Append(axis, new Vector3(0, Y, 0), normal, uv, appendVertex);
					}
					else
					{
						float x = (float)Math.Cos(lastX) * cR;
						float z = (float)Math.Sin(lastX) * cR;

						// The normal is the horizontal radial direction, with no Y component even
						// when Radius1 and Radius2 differ.
						Vector3 normal = Vector3.Normalize(new Vector3(x, 0, z));

						Append(axis, new Vector3(x, Y, z), normal, uv, appendVertex);
					}
					counter++;

					lastX += angle;
				}

				Y += s;
				// Each ring restarts at angle 0, so vertex i of every ring lies at the same angle
				// and quads line up.
				lastX = 0;

			}

			// Vertex i of ring r is at r*resX + i; each band joins ring z to ring z+1.
			int i4 = 0;
			int offset = 0;
			for (int z = 0; z < resY; z++)
			{
				offset = resX * z;

				i4 = 0;
				for (; i4 < resX - 1; i4++)
				{
					// Corners are listed as this ring, next ring, next along this ring, next along
					// the next ring.
					appendFace(new Int4(offset + i4, offset + resX + i4, offset + i4 + 1, offset + i4 + resX + 1));
				}
				// The last quad of each band wraps back to column 0; with resX 4, band 0 yields
				// (0,4,1,5), (1,5,2,6), (2,6,3,7) and this one, (3,7,0,4).
				appendFace(new Int4(offset + i4, offset + resX + i4, offset, offset + resX));
			}
		}

        /// <summary>
        /// Geometry is built along Y; this swaps components of both position and normal to lay it
        /// along the requested axis: Z swaps Y and Z, X swaps X and Y. Any other Axis value appends
        /// no vertex.
        /// </summary>
        private void Append(Axis axis, Vector3 position, Vector3 normal, Vector2 uv, Action<Vector3, Vector3, Vector2> appendVertex)
        {
            if (axis == Axis.Y)
                appendVertex(new Vector3(position.X, position.Y, position.Z), new Vector3(normal.X, normal.Y, normal.Z), uv);

            if (axis == Axis.Z)
                appendVertex(new Vector3(position.X, position.Z, position.Y), new Vector3(normal.X, normal.Z, normal.Y), uv);

            if (axis == Axis.X)
                appendVertex(new Vector3(position.Y, position.X, position.Z), new Vector3(normal.Y, normal.X, normal.Z), uv);
        }
    }

    public class RectangleGridBuilder
    {
        /// <summary>
        /// Counts resX*resY vertices and six indices, two triangles, per cell; a 3x3 grid gives 9
        /// vertices and 24 indices. Bounds are taken in the XY plane at z = 0.
        /// </summary>
        public PrimitiveInfo GetPrimitiveInfo(Grid settings)
        {
            Vector2 size = settings.Size;
            int resolutionX = settings.ResolutionX;
            int resolutionY = settings.ResolutionY;

            float halfSizeX = 0.5f * size.X;
            float halfSizeY = 0.5f * size.Y;

            int indexCount = ((resolutionX - 1) * (resolutionY - 1)) * 6;
            BoundingBox bounds = new BoundingBox(new Vector3(-halfSizeX, -halfSizeY, 0), new Vector3(halfSizeX, halfSizeY, 0));

            return new PrimitiveInfo(resolutionX * resolutionY, indexCount, bounds);
        }

        /// <summary>
        /// Vertices are row-major with row j starting at j*resX; each cell emits (this row i, next
        /// row i, next row i+1, this row i+1), so with resX 3 the first cell is (0,3,4,1).
        /// </summary>
        public void BuildIndices(Grid settings, Action<Int4> appendQuad)
        {
            int resolutionX = settings.ResolutionX;
            int resolutionY = settings.ResolutionY;

            for (int j = 0; j < resolutionY - 1; j++)
            {
                int offset = j * resolutionX;
                int jump = (j + 1) * resolutionX;
                for (int i = 0; i < resolutionX - 1; i++)
                {
                    appendQuad(new Int4(offset + i, jump + i, 1 + jump + i, 1 + offset + i));
                }
            }
        }

        /// <summary>
        /// data must hold at least resX*resY entries; it is filled row-major with the same UVs
        /// Construct produces, u 0..1 along a row and v 1..0 from first row to last.
        /// </summary>
        public void GetUVMap(Grid settings, Vector2[] data)
        {
            int resolutionX = settings.ResolutionX;
            int resolutionY = settings.ResolutionY;

            int counter = 0;

            for (int j = 0; j < resolutionY; j++)
            {
                for (int i = 0; i < resolutionX; i++)
                {
                    Vector2 vertex;
                    vertex.X = ValueMap.MapClamp(i, 0, resolutionX - 1, 0f, 1f);
                    vertex.Y = ValueMap.MapClamp(j, 0, resolutionY - 1, 1f, 0f);

                    data[counter] = vertex;
                    counter++;
                }
            }
        }

        public void Construct(Grid settings, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendQuad)
        {
            Vector2 size = settings.Size;
            int resolutionX = settings.ResolutionX;
            int resolutionY = settings.ResolutionY;
            PlaneAxis axis = settings.PlaneAxis;

            float halfSizeX = 0.5f * size.X;
            float halfSizeY = 0.5f * size.Y;

            // The step is size/(resolution-1) so the first and last columns land on the edges;
            // size 2 with resX 3 gives x = -1, 0, 1.
            float deltaX = halfSizeX / (Convert.ToSingle(resolutionX - 1)) * 2;
            float deltaY = halfSizeY / (Convert.ToSingle(resolutionY - 1)) * 2;

            float currentY = -halfSizeY;

            // One normal serves every vertex: -Z for the XY plane, Up for XZ and Right for YZ.
            Vector3 normal = new Vector3(0, 0, -1);
            if (axis == PlaneAxis.XZ) normal = Vector3.Up;
            else if (axis == PlaneAxis.YZ) normal = Vector3.Right;

            for (int j = 0; j < resolutionY; j++)
            {
                float currentX = -halfSizeX;

                for (int i = 0; i < resolutionX; i++)
                {
                    Vector2 vertex;
                    vertex.X = ValueMap.MapClamp(i, 0, resolutionX - 1, 0f, 1f);
                    vertex.Y = ValueMap.MapClamp(j, 0, resolutionY - 1, 1f, 0f);

                    appendVertex(axis.RemapFromXY(currentX, currentY), normal, vertex);

                    currentX += deltaX;
                }
                currentY += deltaY;
            }

            // Faces follow all vertices and use the same row-major numbering.
            BuildIndices(settings, appendQuad);
        }
    }

    public class SphereQuadBuilder
    {
        /// <summary>
        /// Takes a Grid descriptor and uses the same formulas as
        /// RectangleGridBuilder.GetPrimitiveInfo.
        /// </summary>
        public PrimitiveInfo GetPrimitiveInfo(Grid settings)
        {
            Vector2 size = settings.Size;
            int resolutionX = settings.ResolutionX;
            int resolutionY = settings.ResolutionY;

            float halfSizeX = 0.5f * size.X;
            float halfSizeY = 0.5f * size.Y;

            int indexCount = ((resolutionX - 1) * (resolutionY - 1)) * 6;
            BoundingBox bounds = new BoundingBox(new Vector3(-halfSizeX, -halfSizeY, 0), new Vector3(halfSizeX, halfSizeY, 0));

            return new PrimitiveInfo(resolutionX * resolutionY, indexCount, bounds);
        }

        public void Construct(Sphere settings, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int4> appendQuad)
        {
            float radius = settings.Radius;
            int resolutionX = settings.ResolutionX;
            int resolutionY = settings.ResolutionY;
            float cyclesX = settings.CyclesX;
            float cyclesY = settings.CyclesY;


            float pi = (float)Math.PI;
            float halfPi = pi / 2;
            float twoPi = pi * 2;

            // Rows i = 0..resY give resY+1 latitude rings from bottom to top; each has resX+1
            // vertices, the last at tU = 2π, so the seam column is repeated and can carry u = 1.
            for (int i = 0; i <= resolutionY; i++)
            {
                float inverter = 1.0f - (float)i / (float)resolutionY;
                // tV runs from -π/2 to π/2; with CyclesY 1, row 0 is at y = -radius and row resY
                // at y = +radius.
                float tV = i * pi / resolutionY - halfPi;

                float Sy = (float)Math.Sin((tV) * cyclesY);
                float Cy = (float)Math.Cos((tV) * cyclesY);

                for (int j = 0; j <= resolutionX; j++)
                {
                    float normalized = (float)j / (float)resolutionX;
                    float tU = j * twoPi / resolutionX;


                    float Sx = (float)Math.Sin(tU * cyclesX);
                    float Cx = (float)Math.Cos(tU * cyclesX);

                    // Scaling by the latitude cosine shrinks rings toward the poles; with both
                    // cycles 1 a vertex is radius*(sin tU cos tV, sin tV, cos tU cos tV).
                    Sx = Sx * Cy;
                    Cx = Cx * Cy;

                    Vector3 position = new Vector3(Sx * radius, Sy * radius, Cx * radius);
                    // The normal points from the centre through the vertex.
                    Vector3 normal = Vector3.Normalize(position);
                    Vector2 uv = new Vector2(normalized, inverter);

                    appendVertex(position, normal, uv);
                }
            }

            // Vertices per row, counting the repeated seam vertex.
            int vCount = resolutionX + 1;
            int next0;
            int next1;

            // resY bands of resX+1 quads each.
            for (int i = 0; i < resolutionY; i++)
            {
                for (int j = 0; j <= resolutionX; j++)
                {
                    next0 = i + 1;
                    // The column wraps so the quad starting at the seam column j = resX links back
                    // to column 0; with resX 4, that quad in row 0 is (4,0,5,9).
                    next1 = (j + 1) % vCount;

                    appendQuad(new Int4(i * vCount + j, i * vCount + next1, next0 * vCount + next1, next0 * vCount + j));
                }
            }
        }
    }
}
