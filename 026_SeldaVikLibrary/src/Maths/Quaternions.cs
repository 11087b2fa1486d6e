/*
 * Exposes SharpDX quaternion operations as a function library, with each static method registered
 * through its metadata, operator, slicewise and default attributes. The class holds no fields, and
 * each method passes its inputs to one SharpDX call or a short conversion. Join and Split pack and
 * unpack the four components. The Set/Get pairs for axis-angle and yaw-pitch-roll scale angles by
 * 0.0174533 (≈ π/180) on the way in and by 57.2958 (≈ 180/π) on the way out, so callers work in
 * degrees while SharpDX gets radians. Most quaternion inputs default to (0,0,0,1), the identity
 * rotation.
 */
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Maths
{
	[FunctionLibrary ("Quaternions")]
	public static class Quaternions
	{
		[MetadataAttribute ("flt.library.maths.quaternion.join", "Quaternion", "Join", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion Join (float x, float y, float z, float w = 1f)
		{
			// w defaults to 1, so Join(0,0,0) gives the identity. The components are stored as
			// given and not normalized, so a non-unit quaternion stays non-unit.
			return new Quaternion (x, y, z, w);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.split", "Quaternion", "Split", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static void Split (
			[Default (new float[] { 0, 0, 0, 1 })] Quaternion input,
			out float x,
			out float y,
			out float z,
			out float w)
		{
			// Components come out in the same X, Y, Z, W order that Join takes them, so
			// Split(Join(x,y,z,w)) returns the original four values.
			x = input.X;
			y = input.Y;
			z = input.Z;
			w = input.W;
		}

		[MetadataAttribute ("flt.library.maths.quaternion.dotproduct", "DotProduct", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static float DotProduct ([Default (new float[] { 0, 0, 0, 1 })] Quaternion left, [Default (new float[] { 0, 0, 0, 1 })] Quaternion right)
		{
			// This is the sum of the component-wise products. For unit quaternions, 1 or -1 means
			// both describe the same rotation.
			return Quaternion.Dot (left, right);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.multiply", "*", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion Multiply ([Default (new float[] { 0, 0, 0, 1 })] Quaternion left, [Default (new float[] { 0, 0, 0, 1 })] Quaternion right)
		{
			// Quaternion multiplication is not commutative, so swapping left and right changes the
			// combined rotation.
			return left * right;
		}

		[MetadataAttribute ("flt.library.maths.quaternion.invert", "Invert", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion Invert ([Default (new float[] { 0, 0, 0, 1 })] Quaternion input)
		{
			// For a unit quaternion the inverse equals the conjugate. For other inputs SharpDX
			// also divides by the squared length.
			return Quaternion.Invert (input);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.conjugate", "Conjugate", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion Conjugate ([Default (new float[] { 0, 0, 0, 1 })] Quaternion input)
		{
			// X, Y and Z are negated and W is kept, so (1,2,3,4) becomes (-1,-2,-3,4).
			return Quaternion.Conjugate (input);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.length", "Length", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static float Length ([Default (new float[] { 0, 0, 0, 1 })] Quaternion input)
		{
			return input.Length();
		}

		[MetadataAttribute ("flt.library.maths.quaternion.lengthsquared", "LengthSquared", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static float LengthSquared ([Default (new float[] { 0, 0, 0, 1 })] Quaternion input)
		{
			// This skips the square root: (0,0,0,2) gives 4 here and 2 from Length.
			return input.LengthSquared();
		}

		[MetadataAttribute ("flt.library.maths.quaternion.normalize", "Normalize", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion Normalize ([Default (new float[] { 0, 0, 0, 1 })] Quaternion input)
		{
			// The result has unit length, so (0,0,0,2) becomes (0,0,0,1).
			return Quaternion.Normalize (input);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.slerp", "Slerp", "Quaternion", Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion Slerp (
			[Default (new float[] { 0, 0, 0, 1 })] Quaternion start, 
			[Default (new float[] { 0, 0, 0, 1 })] Quaternion end, 
			float amount)
		{
			// amount is passed through unclamped; 0 returns start and 1 returns end.
			return Quaternion.Slerp (start, end, amount);
		}

		[MetadataAttribute ("flt.library.maths.transforms.lookatlhvquaternion", "LookAtLH", "Quaternion", SubCategory = "Vector",
		Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion LookAtVector (
			[Default (new float[]{0,0,-1})] Vector3 eye, Vector3 target, 
			[Default (new float[]{ 0, 1 ,0})] Vector3 up)
		{
			// eye defaults to (0,0,-1) and up to +Y, while target has no default; the rotation is
			// built for a left-handed system.
			return Quaternion.LookAtLH (eye, target, up);
		}

		[MetadataAttribute ("flt.library.maths.transforms.looktolhvquaternion", "LookToLH", "Quaternion", SubCategory = "Vector",
		Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion LookToVector (
			[Default (new float[]{0,0,-1})] Vector3 direction,
			[Default (new float[]{ 0, 1 ,0})] Vector3 up)
		{
			// Unlike LookAtVector, this takes a direction rather than two points and hands it to
			// RotationLookAtLH together with up.
			return Quaternion.RotationLookAtLH (direction, up);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.transformquat", "*", "Quaternion", SubCategory = "Transform", 
		Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Matrix RotateTransform (
			[Name("Transform In")]Matrix m, 
			[Default (new float[] { 0, 0, 0, 1 })] Quaternion quaternion)
		{
			// SharpDX multiplies row vectors on the left, so the rotation is applied to points
			// first and m afterwards. Swapping the operands would rotate after m's translation.
			return Matrix.RotationQuaternion (quaternion)  * m;
		}

		[MetadataAttribute ("flt.library.maths.quaternion.transformquatpoint", "ApplyTransform", "Quaternion", SubCategory = "Point", 
		Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Vector3 RotateTransform (
			[Default (new float[] { 0, 0, 0, 1 })] Quaternion quaternion, 
			Vector3 point)
		{
			// The point is rotated only; no translation or scale is involved.
			return Vector3.Transform (point, quaternion);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.axisanglequaternion", "AxisAngle", "Quaternion", SubCategory = "Set", 
		Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion AxisAngleSet (
			[Default (new float[] { 0, 1, 0 })] Vector3 axis, 
			float angle
		)
		{
			// The degree input is converted to radians, so an angle of 90 becomes about 1.5708.
			return Quaternion.RotationAxis (axis, angle * 0.0174533f);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.axisanglequaternionget", "AxisAngle", "Quaternion", SubCategory = "Get", 
		Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static void AxisAngleGet (
			[Default (new float[] { 0, 0, 0, 1 })] Quaternion input, 
			out Vector3 axis, 
			out float angle
		)
		{
			axis = input.Axis;
			// This undoes AxisAngleSet's conversion: a quaternion built from 90 degrees reads back
			// close to 90, within float rounding.
			angle = input.Angle * 57.2958f;
		}

		[MetadataAttribute ("flt.library.maths.quaternion.quaterniontomatrix", "ToMatrix", "Quaternion", SubCategory = "Transform",
		Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Matrix ToMatrix (
			[Default (new float[] { 0, 0, 0, 1 })] Quaternion quaternion
		)
		{
			// This produces a pure rotation matrix with no translation; RotateTransform composes
			// the same matrix with an input transform.
			return Matrix.RotationQuaternion (quaternion);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.eulerquaternionset", "YawPitchRoll", "Quaternion", SubCategory = "Set", 
			Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static Quaternion EulerSet (float Pitch, float Yaw, float Roll)
		{
			// Parameters arrive in Pitch, Yaw, Roll order but SharpDX takes yaw first, so the
			// arguments are reordered. Each angle is converted from degrees with the same factor
			// as AxisAngleSet.
			return Quaternion.RotationYawPitchRoll (Yaw * 0.0174533f,
				Pitch * 0.0174533f, Roll * 0.0174533f);
		}

		[MetadataAttribute ("flt.library.maths.quaternion.eulerquaternionget", "YawPitchRoll", "Quaternion", SubCategory = "Get", 
			Author = "Seldavik")]
		[Operator (false)]
		[Slicewise (false)]
		public static void EulerGet (Quaternion input, out float Pitch, out float Yaw, out float Roll)
		{
			// ToEuler's X, Y and Z are read as pitch, yaw and roll, matching EulerSet's parameter
			// order. They are scaled by the inverse of EulerSet's factor. Unlike the other
			// methods, input has no default.
			Vector3 euler = MathUtils.ToEuler (input);
			euler *= 57.2958f;
			Pitch = euler.X;
			Yaw = euler.Y;
			Roll = euler.Z;
		}
	}
}
