/*
 * Provides RectangleF helpers for the function library. They read a rectangle's center and size,
 * build rectangles from a corner or a center, scale width and height, test containment and
 * overlap, and build bounds from a point list. RectangleF is a struct, so the scaling methods edit
 * their own copy of input and return it, leaving the caller's rectangle unchanged. X and Y serve
 * as the top-left corner, which is why the center constructor and the right/bottom scaling options
 * adjust them.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Maths
{
	[FunctionLibrary ("Rectangles")]
	public static class Rectangles
	{
		[MetadataAttribute ("flt.library.maths.rectangle.center", "Center", "Rectangle", 
			Author = "Seldavik", Help = "Gets rectangle center")]
		[Slicewise ( false )]
		[Operator (false)]
		public static Vector2 Center (RectangleF input)
		{
			return input.Center;
		}

		[MetadataAttribute ("flt.library.maths.rectangle.size", "Size", "Rectangle", 
			Author = "Seldavik", Help = "Gets rectangle size")]
		[Slicewise ( false )]
		[Operator (false)]
		public static Vector2 Size (RectangleF input)
		{
			return new Vector2 (input.Width, input.Height);
		}

		[MetadataAttribute ("flt.library.maths.rectangle.join", "Rectangle", "Join", 
			Author = "Seldavik", Help = "Creates a rectangle using top left as input")]
		[Slicewise ( false )]
		[Operator (false)]
		public static RectangleF JoinRectangle (
			float x,
			float y,
			float width = 1,
			float height = 1
		)
		{
			// x and y give the top-left corner. Width and height default to 1 and are not checked
			// for sign.
			return new RectangleF (x, y, width, height);
		}


		[MetadataAttribute ("flt.library.maths.rectangle.joincenter", "Rectangle", "Join", SubCategory = "Center",
			Author = "Seldavik", Help = "Creates a rectangle using center as input")]
		[Slicewise ( false )]
		[Operator (false)]
		public static RectangleF JoinRectangleCenter (
			float centerX,
			float centerY,
			float width = 1,
			float height = 1
		)
		{
			// Half of each size is subtracted to reach the top-left corner: center (10,10) with
			// size 4 by 2 gives X 8 and Y 9.
			float cy = centerY - height * 0.5f;
			float cx = centerX - width * 0.5f;

			return new RectangleF (cx, cy, width, height);
		}

		[MetadataAttribute ("flt.library.maths.rectangle.scalevector", "ScaleBounds", "Rectangle", SubCategory = "Vector",
			Author = "Seldavik", Help = "Scales width and height of rectangle")]
		[Slicewise ( false )]
		[Operator (false)]
		[ClosedDelegate ("flt.library.maths.rectangle.scalevector.closeddelegate")]
		public static RectangleF ScaleBoundsRelativeVector (RectangleF input, [Default(new object[]{ 1f, 1f })] Vector2 scaling)
		{
			// X and Y are kept, so the rectangle grows or shrinks away from its top-left corner.
			// The default scaling (1,1) returns it unchanged.
			input.Width = input.Width * scaling.X;
			input.Height = input.Height * scaling.Y;

			return input;
		}


		[MetadataAttribute ("flt.library.maths.rectangle.scale", "ScaleBounds", "Rectangle", SubCategory = "",
			Author = "Seldavik", Help = "Scales width and height of rectangle")]
		[Slicewise ( false )]
		[Operator (false)]
		[ClosedDelegate ("flt.library.maths.rectangle.scale.closeddelegate")]
		public static RectangleF ScaleBoundsRelative (
			RectangleF input, 
			float x = 1, float y = 1,
			bool right = false, bool bottom = false)
		{
			// With right set, the right edge stays fixed. Width 10 at X 0 scaled by 0.5 gives r 5
			// and dw 5, so X moves to 5 and the right edge stays at 10. Otherwise only the width
			// changes and the left edge stays.
			if (right == true) {
				float r = input.Width * x;
				float dw = input.Width - r;
				input.Width = r;
				input.X += dw;
			} else {
				input.Width = input.Width * x;
			}

			// The vertical axis works the same way: the bottom edge stays fixed when bottom is
			// set, and the top edge stays when it is not.
			if (bottom == true) {
				float b = input.Height * y;
				float dh = input.Height - b;
				input.Height = b;
				input.Y += dh;
			} else {
				input.Height = input.Height * y;
			}

			return input;
		}

		[MetadataAttribute ("flt.library.maths.rectangle.containspoint", "Contains", "Rectangle", SubCategory = "Point",
			Author = "Seldavik", Help = "Tests if rectangle contains a point")]
		[Slicewise ( false )]
		[Operator (false)]
		[ClosedDelegate ("flt.library.maths.rectangle.containspoint.closeddelegate")]
		public static bool ContainsPoint (RectangleF input, Vector2 point)
		{
			return input.Contains (point);
		}


		[MetadataAttribute ("flt.library.maths.rectangle.containsrectangle", "Contains", "Rectangle", SubCategory = "Rectangle",
			Author = "Seldavik", Help = "Tests if rectangle contains another rectangle")]
		[Slicewise ( false )]
		[Operator (false)]
		public static bool ContainsRectangle (RectangleF input, RectangleF other)
		{
			// This uses SharpDX's ref/out overload; r receives whether other lies inside input.
			bool r;
			input.Contains (ref other, out r);
			return r;
		}



		[MetadataAttribute ("flt.library.maths.rectangle.intersectsrectangle", "Intersects", "Rectangle", SubCategory = "Rectangle",
			Author = "Seldavik", Help = "Tests if rectangle intersects with another rectangle")]
		[Slicewise ( false )]
		[Operator (false)]
		public static bool InstersectsRectangle (RectangleF input, RectangleF other)
		{
			return input.Intersects (other);
		}


		[MetadataAttribute ("flt.library.maths.rectangle.frompointlist", "FromPointList", "Rectangle",
			Author = "Seldavik")]
		[Operator (false)]
		public static BoundingBox ComputeBoundingRect (IReadOnlyList<Vector3> input)
		{
			// The result is a 3D BoundingBox built by BoundsBuilders from the points, not a
			// RectangleF.
			return BoundsBuilders.BoundingBoxFromPointList (input);
		}
	}
}
