/*
 * Builds, splits and queries 2D segments, and turns a segment into a matrix that maps a unit
 * segment along +Y from the origin onto it. AxisAngle lifts the segment to 3D with ToSegment3(0f),
 * then composes scale, rotation and translation in SharpDX's row-vector order.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Maths
{
	[FunctionLibrary ("Segment2")]
	public static class Segments2d
	{
		[MetadataAttribute ("flt.library.maths.segment2d.join", "Segment2d", "Join",
			Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Segment2 Join (
			[Default (new float[] { -1, -1 })] Vector2 from,
			[Default (new float[] { 1, 1 })] Vector2 to)
		{
			return new Segment2 (from, to);
		}

		[MetadataAttribute ("flt.library.maths.segment2d.split", "Segment2d", "Split",
			Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static void Split (
			Segment2 input,
			out Vector2 from,
			out Vector2 to)
		{
			from = input.From;
			to = input.To;
		}
		
		[MetadataAttribute ("flt.library.maths.segment2d.direction", "Direction", "Segment", SubCategory = "2d",
			Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Vector2 Direction (Segment2 input)
		{
			return input.Direction;
		}

		[MetadataAttribute ("flt.library.maths.segment2d.axisangle", "AxisAngle", "Segment", SubCategory = "2d",
			Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Matrix AxisAngle (Segment2 input)
		{
			Segment3 ns = input.ToSegment3 (0f);
			Matrix wtf = Matrix.Translation (ns.From);

			//find the lengthto set the Vertical scaling
			Vector3 cDir = ns.To - ns.From;
			float length = cDir.Length ();
			cDir.Normalize ();

			Vector3 vAxis = Vector3.Cross (Vector3.UnitY, cDir);
			vAxis.Normalize ();

			// The rotation turns +Y onto the segment direction about the axis perpendicular to
			// both. Example: a segment from the origin to (2,0,0) gives cDir (1,0,0), vAxis
			// (0,0,-1), an angle of π/2 and a length of 2.
			float angle = (float)Math.Acos (Vector3.Dot (cDir, Vector3.UnitY));
			wtf = Matrix.RotationAxis (vAxis, angle) * wtf;
			Matrix scale = Matrix.Scaling (1, length, 1);
			// In row-vector order, +Y is first stretched to the segment length, then rotated, then
			// moved to From, so (0,1,0) lands on To.
			return scale * wtf;
		}
	}
}
