/*
 * Works with SharpDX rays for the function library. It builds and splits rays, derives a ray from
 * a transform matrix or from a screen position, moves a ray into an object's local space, and
 * tests rays against spheres, rays, boxes, planes and triangles. Ray and the shape types are
 * structs passed by value, so edits to the ray and the by-ref calls into SharpDX act on local
 * copies, never on the caller's values. The transformed variants invert the given matrix and bring
 * the ray into the shape's space rather than moving the shape.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Maths
{
	[FunctionLibrary ("Rays")]
	public static class RayFunctions
	{
		private static readonly Vector3[] quadVertices = new Vector3[4] {
			new Vector3 (-0.5f, -0.5f, 0),
			new Vector3 (0.5f, -0.5f, 0),
			new Vector3 (0.5f, 0.5f, 0),
			new Vector3 (-0.5f, 0.5f, 0)
		};

		[MetadataAttribute ("flt.library.base.rays.join", "Ray", "Join", 
			Author = "Seldavik", Help = "Builds a ray")]
		[Operator (false)]
		[Slicewise (false)]
		public static Ray RayJoin (
			Vector3 origin,
			[Default (new float[]{ 0, 0, -1 })] Vector3 direction)
		{
			// direction defaults to (0,0,-1) and is stored without normalizing.
			return new Ray (origin, direction);
		}

		[MetadataAttribute ("flt.library.base.rays.split", "Ray", "Split", 
			Author = "Seldavik", Help = "Splits a ray")]
		[Operator (false)]
		[Slicewise (false)]
		public static void RaySplit (
			Ray ray,
			out Vector3 position,
			out Vector3 direction)
		{
			position = ray.Position;
			direction = ray.Direction;
		}

		[MetadataAttribute ("flt.library.base.rays.frommatrix", "AsRay", "Matrix", 
			Author = "Seldavik", Help = "Builds a ray from a matrix, assuming affine without scaling")]
		[Operator (false)]
		[Slicewise (false)]
		public static Ray AsRayMatrix (Matrix input)
		{
			// The local point one unit along +Z is transformed, and the matrix's translation row
			// (M41..M43) is subtracted, which leaves the matrix's Z axis in world space as the
			// direction. Example: a pure translation to (3,0,0) gives origin (3,0,0) and direction
			// (0,0,1).
			Vector3 positionLocal = new Vector3 (0,0,1);
			Vector3 rayPosWorld = new Vector3 (input.M41, input.M42, input.M43);
			Vector3 transformPos = Vector3.TransformCoordinate (positionLocal, input);
			Vector3 dirWorld = Vector3.Normalize (transformPos - rayPosWorld);

			return new Ray (rayPosWorld, dirWorld);
		}

		[MetadataAttribute ("flt.library.base.rays.transform", "RayTransform", "Object", 
			Author = "Seldavik", Help = "Builds a ray")]
		[Operator (false)]
		[Slicewise (false)]
		public static Ray RayTransform (
			Ray input, Matrix objectTransform)
		{
			// The inverse takes the ray from world space into the object's local space, where it
			// can be tested against untransformed shapes.
			Matrix invObjectTransform = Matrix.Invert (objectTransform);
			input.Position = Vector3.TransformCoordinate (input.Position, invObjectTransform);

			// Transforming the direction as a point picks up the inverse translation, and
			// subtracting the transformed origin cancels it, leaving only the rotation and scale.
			// Example: for a translation by (5,0,0), a ray at (5,0,0) pointing (0,0,1) gets origin
			// (0,0,0); newDir is (-5,0,1), zero is (-5,0,0), so the direction is (0,0,1).
			Vector3 newDir = Vector3.TransformCoordinate (input.Direction, invObjectTransform);
			Vector3 zero = Vector3.TransformCoordinate (Vector3.Zero, invObjectTransform);
			input.Direction = newDir - zero;
			// Direction is a field of the struct copy, so Normalize edits the copy that is
			// returned, removing any length change caused by scale in the matrix.
			input.Direction.Normalize ();
			return input;
		}

		[MetadataAttribute ("flt.library.base.rays.fromscreenpoint", "AsRay", "Vector2", 
			Author = "Seldavik", Help = "")]
		[Operator (false)]
		[Slicewise (false)]
		public static Ray AsRay (
			[Name("Position")]Vector2 p,
			[Name("View Projection")]Matrix vp)
		{
			// The inverse view-projection maps device coordinates back to world space. p is used
			// directly as x and y, so it is taken in device coordinates rather than pixels.
			Matrix m = Matrix.Invert (vp);

			// Depth 0 and depth 1 are the near and far planes. TransformCoordinate divides by w,
			// which gives the world point under p on each plane.
			Vector3 near = new Vector3 (p.X, p.Y, 0);
			near = Vector3.TransformCoordinate (near, m);

			Vector3 far = new Vector3 (p.X, p.Y, 1);
			far = Vector3.TransformCoordinate (far, m);

			Vector3 dir = far - near;
			dir.Normalize ();
			// The ray starts on the near plane, not at the camera position.
			return new Ray (near, dir);
		}

		/// <summary>
		/// RaySphere intersection test.
		/// </summary>
		/// <param name="sphere">Sphere to test.</param>
		/// <param name="IntersectionPoint">Point of intersection.</param>
		/// <returns>Whether the two objects intersect.</returns>
		[MetadataAttribute ("flt.library.base.rays.intersectssphere", "RaySphere", "Intersection",
			Author = "Seldavik", Help = "Ray/Sphere intersection test")]
		[Operator (false)]
		[Slicewise (false)]
		public static bool Intersects (
			Ray ray, 
			BoundingSphere sphere, 
			out Vector3 IntersectionPoint)
		{
			// sphere is this method's own copy, so the by-ref call cannot change the caller's
			// value.
			return ray.Intersects (ref sphere, out IntersectionPoint);
		}

		/// <summary>
		/// RayRay intersection test.
		/// </summary>
		/// <param name="ray2">Ray to test.</param>
		/// <param name="IntersectionPoint">Point of intersection.</param>
		/// <returns>Whether the two objects intersect.</returns>
		[MetadataAttribute ("flt.library.base.rays.intersectsray", "RayRay", "Intersection", 
			Author = "Seldavik", Help = "Ray/Sphere intersection test")]
		[Operator (false)]
		[Slicewise (false)]
		public static bool Intersects (
			Ray ray1, 
			Ray ray2,
			out Vector3 IntersectionPoint)
		{
			return ray1.Intersects (ref ray2, out IntersectionPoint);
		}

		/// <summary>
		/// RayBox intersection test.
		/// </summary>
		/// <param name="box">Box to test.</param>
		/// <param name="IntersectionPoint">Point of intersection.</param>
		/// <returns>Whether the two objects intersect.</returns>
		[MetadataAttribute ("flt.library.base.rays.intersectsbox", "RayBox", "Intersection",
			Author = "Seldavik", Help = "Ray/Box intersection test")]
		[Operator (false)]
		[Slicewise (false)]
		public static bool Intersects (
			Ray ray, 
			BoundingBox box,
			out Vector3 IntersectionPoint)
		{
			return ray.Intersects (ref box, out IntersectionPoint);
		}

		/// <summary>
		/// RayBox intersection test.
		/// </summary>
		/// <param name="box">Box to test.</param>
		/// <param name="IntersectionPoint">Point of intersection.</param>
		/// <returns>Whether the two objects intersect.</returns>
		[MetadataAttribute ("flt.library.base.rays.intersectsboxtransformed", "RayBox", "Intersection", SubCategory = "Transformed",
			Author = "Seldavik", Help = "Ray/Box intersection test")]
		[Operator (false)]
		[Slicewise (false)]
		public static bool Intersects (
			Ray ray, 
			BoundingBox box, 
			Matrix boxTransform,
			out Vector3 IntersectionPoint)
		{
			// This is the same object-space conversion as RayTransform, except that the direction
			// is not normalized.
			Matrix invBoxTransform = Matrix.Invert (boxTransform);
			ray.Position = Vector3.TransformCoordinate (ray.Position, invBoxTransform);

			Vector3 newDir = Vector3.TransformCoordinate (ray.Direction, invBoxTransform);
			Vector3 zero = Vector3.TransformCoordinate (Vector3.Zero, invBoxTransform);
			ray.Direction = newDir - zero;

			// The ray is never transformed back, so IntersectionPoint is in the box's local space,
			// not world space.
			return ray.Intersects (ref box, out IntersectionPoint);
		}

		/// <summary>
		/// RayPlane intersection test.
		/// </summary>
		/// <param name="plane">Plane to test.</param>
		/// <param name="intersectionPoint">Point of intersection.</param>
		/// <returns>Whether the two objects intersect.</returns>
		[MetadataAttribute ("flt.library.base.rays.intersectsplane", "RayPlane", "Intersection",
			Author = "Seldavik", Help = "Ray/Plane intersection test")]
		[Operator (false)]
		[Slicewise (false)]
		public static bool Intersects (
			Ray ray, 
			Plane plane, 
			out Vector3 intersectionPoint)
		{
			return ray.Intersects (ref plane, out intersectionPoint);
		}

		/// <summary>
		/// RayTriangle intersection test.
		/// </summary>
		/// <param name="vertex1">First triangle vertex to test.</param>
		/// <param name="vertex2">Second triangle vertex to test.</param>
		/// <param name="vertex3">Third triangle vertex to test.</param>
		/// <param name="intersectionPoint">Point of intersection.</param>
		/// <returns>Whether the two objects intersect.</returns>
		[MetadataAttribute ("flt.library.base.rays.intersectstriangle", "RayTriangle", "Intersection",
			Author = "Seldavik", Help = "Ray/Triangle intersection test")]
		[Operator (false)]
		[Slicewise (false)]
		public static bool Intersects (
			Ray ray, 
			Vector3 vertex1, 
			Vector3 vertex2, 
			Vector3 vertex3, 
			out Vector3 intersectionPoint)
		{
			// The three vertices are local copies, so the by-ref call leaves the caller's vertices
			// unchanged.
			return ray.Intersects (ref vertex1, ref vertex2, ref vertex3, out intersectionPoint);
		}
	}
}
