/*
 * Static node functions that build quadratic and cubic Bezier segment values, in 2D and 3D, from
 * their points. Each one copies its inputs into the out struct with no computation.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Custom
{
	/// <summary>
	/// Groups these functions under the "Bezier" library name.
	/// </summary>
	[FunctionLibrary("Bezier")]
	public static class ShapeFunctions
	{
		/// <summary>
		/// From and To are the endpoints, and Control is the single point that bends the curve
		/// between them. Each member is written so the out parameter is definitely assigned.
		/// </summary>
		[Metadata("flt.library.base.quadbezier2d.join", "QuadBezierSegment2d", "Join", Author="daldetro")]
		[Operator(false)]
		[Slicewise(false)]
		public static void JoinBezier2d(Vector2 from, Vector2 control, Vector2 to, out QuadraticBezierSegment2 output)
		{
			output.From = from;
			output.Control = control;
			output.To = to;
		}

		/// <summary>
		/// Same as the 2D join, with 3D points.
		/// </summary>
		[Metadata("flt.library.base.quadbezier3d.join", "QuadBezierSegment3d", "Join", Author="daldetro")]
		[Operator(false)]
		[Slicewise(false)]
		public static void JoinBezier3d(Vector3 from, Vector3 control, Vector3 to, out QuadraticBezierSegment3 output)
		{
			output.From = from;
			output.Control = control;
			output.To = to;
		}

		// Bezier Cubic	
		[Metadata("flt.library.base.cubicbezier2d.join", "CubicBezierSegment2d", "Join", Author="daldetro")]
		[Operator(false)]
		[Slicewise(false)]
		public static void JoinBezierCubic2d(Vector2 from, Vector2 control1, Vector2 control2, Vector2 to, out CubicBezierSegment2 output)
		{
			// In a cubic segment, Control1 shapes the curve leaving From and Control2 shapes it
			// arriving at To.
			output.From = from;
			output.Control1 = control1;
			output.Control2 = control2;
			output.To = to;
		}
		
		/// <summary>
		/// Same as the 2D cubic join, with 3D points.
		/// </summary>
		[Metadata("flt.library.base.cubicbezier3d.join", "CubicBezierSegment3d", "Join", Author="daldetro")]
		[Operator(false)]
		[Slicewise(false)]
		public static void JoinBezierCubic3d(Vector3 from, Vector3 control1, Vector3 control2, Vector3 to, out CubicBezierSegment3 output)
		{
			output.From = from;
			output.Control1 = control1;
			output.Control2 = control2;
			output.To = to;
		}
	}
}
