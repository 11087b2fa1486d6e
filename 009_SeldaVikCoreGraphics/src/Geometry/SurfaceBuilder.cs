/*
 * Tessellates Bezier patches into a resX by resY grid of vertices over a unit square centred on
 * the origin, each vertex being a weighted sum of the control points with weights from
 * BernsteinBasis.ComputeBasis at its (u, v) sample. Triangle indices are then built by a
 * GridBuilder given the same resolution. The 2d builder can take control points as absolute
 * positions and blends UVs from four corner coordinates; the 3d builder always offsets X and Y by
 * the sample position and keeps each control point's Z.
 */
using SeldaVik.Core.Maths;
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class BezierPatch2dBuilder : IGeometryBuilder<BezierPatch2d>
    {
		public PrimitiveInfo GetPrimitiveInfo(BezierPatch2d descriptor)
		{
			// Sizes are not reported ahead of construction; callers get PrimitiveInfo.Unknown.
			return PrimitiveInfo.Unknown;
		}

		public void Construct(BezierPatch2d descriptor, System.Action<Vector3, Vector3, Vector2> appendVertex, System.Action<Int3> appendTriangle)
		{
			int resX = descriptor.ResolutionX;
			int resY = descriptor.ResolutionY;

			int controlResX = descriptor.ControlResolutionX;
			int controlResY = descriptor.ControlResolutionY;

			float sizeX = 0.5f;
			float sizeY = 0.5f;

			// Step 1/(resX-1) so samples span -0.5..0.5; resX 5 steps by 0.25.
			float deltaX = sizeX / System.Convert.ToSingle(resX - 1) * 2;
			float deltaY = sizeY / System.Convert.ToSingle(resY - 1) * 2;

			float currentY = -sizeY;
			float initX = -0.5f;
			float initY = 0.5f;

			float deltaCX = 1f / (controlResX - 1);
			float deltaCY = 1f / (controlResY - 1);

			Vector3 normal = new Vector3(0, 0, -1);

			// ControlPoints is read row-major, ControlResolutionX per row and
			// ControlResolutionX*ControlResolutionY in all; 2d points get Z = 0.
			var controls = new List<Vector3>(controlResX * controlResY);
			int counterC = 0;

			for (int j = 0; j < controlResX * controlResY; j++)
			{
				Vector2 c = descriptor.ControlPoints[j];

				controls.Add(new Vector3(c.X, c.Y, 0));

				initX += deltaCX;
				counterC++;

				if (counterC == controlResY)
				{
					counterC = 0;
					initX = -0.5f;
					initY -= deltaCY;
				}
			}

			// Scratch array reused for every sample and rewritten in full before each evaluation.
			var computedVertex = new Vector3[controls.Count];

			for (int j = 0; j < resY; j++)
			{
				float currentX = -sizeX;

				for (int i = 0; i < resX; i++)
				{
					float normalizeX = ValueMap.MapClamp(i, 0, resX - 1, 0f, 1f);
					// u is 0 at the left and 1 at the right; v is 1 on the first row and 0 on the
					// last.
					float normalizeY = ValueMap.MapClamp(j, 0, resY - 1, 1f, 0f);

					// Weights are recomputed per sample, of degree controlResX-1 across and
					// controlResY-1 down.
					float[] basisU = BernsteinBasis.ComputeBasis(controlResX - 1, normalizeX);
					float[] basisV = BernsteinBasis.ComputeBasis(controlResY - 1, normalizeY);


					for (int k = 0; k < controls.Count; k++)
					{
						// Absolute takes control points as given; otherwise each is offset by the
						// sample's position in the unit square, so the control points act as
						// displacements around that position.
						if (descriptor.Absolute)
						{
							computedVertex[k].X = controls[k].X;
							computedVertex[k].Y = controls[k].Y;
						}
						else
						{

							computedVertex[k].X = currentX + controls[k].X;
							computedVertex[k].Y = currentY + controls[k].Y;
						}
					}

					// UV is blended from the four corner coordinates by (u, v), then v is flipped.
					var uv = MathUtils.BilinearInterpolation(descriptor.TextureCoordinates[0], descriptor.TextureCoordinates[1], descriptor.TextureCoordinates[2], descriptor.TextureCoordinates[3], normalizeX, normalizeY);
					uv.Y = 1 - uv.Y;
					var vertex = EvaluateBezier(computedVertex, basisU, basisV, controlResX, controlResY);

					currentX += deltaX;

					appendVertex(vertex, normal, uv);
				}

				currentY += deltaY;
			}

			// Only the sample resolution is passed on; vertices above were emitted row-major, row
			// j starting at j*resX.
			GridBuilder gridBuilder = new GridBuilder();

			var grid = new Grid()
			{
				ResolutionX = descriptor.ResolutionX,
				ResolutionY = descriptor.ResolutionY
			};

			gridBuilder.BuildIndices(grid, appendTriangle);
		}

		/// <summary>
		/// Sums BasisU[i]*BasisV[j] times verts[j*cx + i], walking verts row by row; with cx 3 and
		/// cy 2, verts[4] is row 1, column 1 and is weighted by BasisU[1]*BasisV[1]. verts must
		/// hold cx*cy points.
		/// </summary>
		private Vector3 EvaluateBezier(Vector3[] verts, float[] BasisU, float[] BasisV, int cx, int cy)
		{
			Vector3 evaluatedPoint = Vector3.Zero;

			int controlCounter = 0;
			for (int j = 0; j < cy; j++)
			{
				Vector3 localEvaluatedPoint = Vector3.Zero;

				for (int i = 0; i < cx; i++)
				{
					localEvaluatedPoint = localEvaluatedPoint + (verts[controlCounter] * BasisU[i]);
					controlCounter++;
				}

				localEvaluatedPoint *= BasisV[j];

				evaluatedPoint += localEvaluatedPoint;
			}

			return evaluatedPoint;
		}
	}

	public class BezierPatch3dBuilder : IGeometryBuilder<BezierPatch3d>
    {
		public PrimitiveInfo GetPrimitiveInfo(BezierPatch3d descriptor)
		{
			return PrimitiveInfo.Unknown;
		}

		public void Construct(BezierPatch3d descriptor, System.Action<Vector3, Vector3, Vector2> appendVertex, System.Action<Int3> appendTriangle)
		{
			int resX = descriptor.ResolutionX;
			int resY = descriptor.ResolutionY;

			int controlResX = descriptor.ControlResolutionX;
			int controlResY = descriptor.ControlResolutionY;

			float sizeX = 0.5f;
			float sizeY = 0.5f;

			float deltaX = sizeX / System.Convert.ToSingle(resX - 1) * 2;
			float deltaY = sizeY / System.Convert.ToSingle(resY - 1) * 2;

			float currentY = -sizeY;
			float initX = -0.5f;
			float initY = 0.5f;

			float deltaCX = 1f / (controlResX - 1);
			float deltaCY = 1f / (controlResY - 1);

			Vector3 normal = new Vector3(0, 0, -1);

			var controls = new List<Vector3>(controlResX * controlResY);
			int counterC = 0;

			for (int j = 0; j < controlResX * controlResY; j++)
			{
				Vector3 c = descriptor.ControlPoints[j];

				// Z is kept so the patch can leave the plane.
				controls.Add(new Vector3(c.X, c.Y, c.Z));

				initX += deltaCX;
				counterC++;

				if (counterC == controlResY)
				{
					counterC = 0;
					initX = -0.5f;
					initY -= deltaCY;
				}
			}

			var computedVertex = new Vector3[controls.Count];

			for (int j = 0; j < resY; j++)
			{
				float currentX = -sizeX;

				for (int i = 0; i < resX; i++)
				{
					float normalizeX = ValueMap.MapClamp(i, 0, resX - 1, 0f, 1f);
					float normalizeY = ValueMap.MapClamp(j, 0, resY - 1, 1f, 0f);

					float[] basisU = BernsteinBasis.ComputeBasis(controlResX - 1, normalizeX);
					float[] basisV = BernsteinBasis.ComputeBasis(controlResY - 1, normalizeY);


					// There is no Absolute mode here: X and Y are always offset by the sample
					// position and Z comes from the control point.
					for (int k = 0; k < controls.Count; k++)
					{
						computedVertex[k].X = currentX + controls[k].X;
						computedVertex[k].Y = currentY + controls[k].Y;
						computedVertex[k].Z = controls[k].Z;
					}

					// UV is the raw (u, v) sample, v already 1 on the first row, with no corner
					// coordinates or flip.
					var uv = new Vector2(normalizeX, normalizeY);
					var vertex = EvaluateBezier(computedVertex, basisU, basisV, controlResX, controlResY);

					currentX += deltaX;

					appendVertex(vertex, normal, uv);
				}

				currentY += deltaY;
			}

			GridBuilder gridBuilder = new GridBuilder();

			var grid = new Grid()
			{
				ResolutionX = descriptor.ResolutionX,
				ResolutionY = descriptor.ResolutionY
			};

			gridBuilder.BuildIndices(grid, appendTriangle);
		}

		/// <summary>
		/// Same weighted sum as BezierPatch2dBuilder.EvaluateBezier.
		/// </summary>
		private Vector3 EvaluateBezier(Vector3[] verts, float[] BasisU, float[] BasisV, int cx, int cy)
		{
			Vector3 evaluatedPoint = Vector3.Zero;

			int controlCounter = 0;
			for (int j = 0; j < cy; j++)
			{
				Vector3 localEvaluatedPoint = Vector3.Zero;

				for (int i = 0; i < cx; i++)
				{
					localEvaluatedPoint = localEvaluatedPoint + (verts[controlCounter] * BasisU[i]);
					controlCounter++;
				}

				localEvaluatedPoint *= BasisV[j];

				evaluatedPoint += localEvaluatedPoint;
			}

			return evaluatedPoint;
		}
	}
}
