using SharpDX;

namespace SeldaVik.Core.Maths.Spatial
{	
	public static class SplitExtensionMethods
	{
		/// <summary>
		/// Splits rectangle into 4 equal segments
		/// </summary>
		public static RectangleF[] Split(this RectangleF rectangle)
		{
			// Order is top-left, top-right, bottom-left, bottom-right; for 0,0,10,10 the four
			// parts are 5x5 at (0,0), (5,0), (0,5) and (5,5).
			RectangleF[] bounds = new RectangleF[4];

			Vector2 center     = rectangle.Center;
			Vector2 sizeSplit = new Vector2(rectangle.Width * 0.5f, rectangle.Height * 0.5f);

			bounds[0] = new RectangleF(rectangle.Left, rectangle.Top, sizeSplit.X, sizeSplit.Y);
			bounds[1] = new RectangleF(center.X, rectangle.Top, sizeSplit.X, sizeSplit.Y);
			bounds[2] = new RectangleF(rectangle.Left, center.Y, sizeSplit.X, sizeSplit.Y);
			bounds[3] = new RectangleF(center.X, center.Y, sizeSplit.X, sizeSplit.Y);

			return bounds;
		}

		/// <summary>
		/// Used to test intersection between rectangle and circle
		/// </summary>
		/// <param name="position">Center of the circle</param>
		/// <param name="radiusSquare">Squared radius of the circle</param>
		public static bool Intersect(this RectangleF rectangle, Vector2 position, float radiusSquare)
		{
			// Clamping the circle center into the rectangle gives the nearest point of the
			// rectangle, so the test is nearest-point distance against the radius.
			float closestX = MathUtil.Clamp(position.X, rectangle.Left, rectangle.Right);
			float closestY = MathUtil.Clamp(position.Y, rectangle.Top, rectangle.Bottom);

			float dX   = position.X - closestX;
			float dY   = position.Y - closestY;

			// The comparison is strict, so a circle that only touches the edge does not count as
			// intersecting.
			return (dX * dX + dY * dY) < radiusSquare;
		}

		/// <summary>
		/// For min (0,0,0) and max (4,2,6) this gives (2,1,3).
		/// </summary>
		public static Vector3 Center(this BoundingBox box) => (box.Maximum + box.Minimum) * 0.5f;

		/// <summary>
		/// Splits bounding box into 8
		/// </summary>
		public static BoundingBox[] Split(this BoundingBox box)
		{
			// Index bit 2 selects the upper X half, bit 1 the upper Y half and bit 0 the upper Z
			// half, so children can be addressed by bit pattern.
			var bounds = new BoundingBox[8];
			//This is ain't pretty, but should be fast
			var center = Center(box);
			var min    = box.Minimum;
			var max    = box.Maximum;

			//x- y- z-
			bounds[0] = new BoundingBox(new Vector3(min.X, min.Y, min.Z), new Vector3(center.X, center.Y, center.Z));
			//x- y- z+
			bounds[1] = new BoundingBox(new Vector3(min.X, min.Y, center.Z), new Vector3(center.X, center.Y, max.Z));
			//x- y+ z-
			bounds[2] = new BoundingBox(new Vector3(min.X, center.Y, min.Z), new Vector3(center.X, max.Y, center.Z));
			//x- y+ z+
			bounds[3] = new BoundingBox(new Vector3(min.X, center.Y, center.Z), new Vector3(center.X, max.Y, max.Z));
			//x+ y- z-
			bounds[4] = new BoundingBox(new Vector3(center.X, min.Y, min.Z), new Vector3(max.X, center.Y, center.Z));
			//x+ y- z+
			bounds[5] = new BoundingBox(new Vector3(center.X, min.Y, center.Z), new Vector3(max.X, center.Y, max.Z));
			//x+ y+ z-
			bounds[6] = new BoundingBox(new Vector3(center.X, center.Y, min.Z), new Vector3(max.X, max.Y, center.Z));
			//x+ y+ z+
			bounds[7] = new BoundingBox(new Vector3(center.X, center.Y, center.Z), new Vector3(max.X, max.Y, max.Z));
			return bounds;
		}

		/// <summary>
		/// Swaps mins and maxs, if they are incorrectly specified
		/// </summary>
		//Maybe not the best to name it as extension
		public static void SwapBounds(ref BoundingBox box)
		{
			// Each axis is checked on its own, so only the inverted axes are swapped and a box
			// with min > max on X alone keeps its Y and Z.
			if (box.Minimum.X > box.Maximum.X)
			{
				Utilities.Swap(ref box.Minimum.X, ref box.Maximum.X);
			}

			if (box.Minimum.Y > box.Maximum.Y)
			{
				Utilities.Swap(ref box.Minimum.Y, ref box.Maximum.Y);
			}

			if (box.Minimum.Z > box.Maximum.Z)
			{
				Utilities.Swap(ref box.Minimum.Z, ref box.Maximum.Z);
			}
		}
	}
}
