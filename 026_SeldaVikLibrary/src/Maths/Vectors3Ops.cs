using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Vector math library functions, operators.
    /// </summary>
    [FunctionLibrary("VectorNodes")]
    public static class Vectors3Ops
    {
        /// <summary>
        /// Dot product of two vectors
        /// </summary>
        /// <param name="input1">First vector 3</param>
        /// <param name="input2">Second vector 3</param>
        /// <returns>Dot product</returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.dot", "DotProduct", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float DotProduct3(Vector3 input1, Vector3 input2)
        {
            // A result of zero means the inputs are perpendicular. With unit-length inputs the
            // result is the cosine of the angle between them.
            return Vector3.Dot(input1, input2);
        }

        /// <summary>
        /// Cross product of two vectors
        /// </summary>
        /// <param name="input1">First vector 3</param>
        /// <param name="input2">Second vector 3</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.cross", "CrossProduct", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 CrossProduct3(Vector3 input1, Vector3 input2)
        {
            // The order matters: swapping the inputs negates the result. Parallel or zero inputs
            // give a zero vector.
            return Vector3.Cross(input1, input2);
        }


        /// <summary>
        /// Normalize 3d vector
        /// </summary>
        /// <param name="input">Input 3d vector</param>
        /// <returns>>normalized vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.normalize", "Normalize", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Normalize3(Vector3 input)
        {
            // A zero-length input has no direction, so the result then depends on how SharpDX
            // treats it.
            return Vector3.Normalize(input);
        }

        /// <summary>
        /// Length of a 3d vector
        /// </summary>
        /// <param name="input">Input 3d vector</param>
        /// <returns>length of a vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.length", "Length", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float Length3(Vector3 input)
        {
            // This takes a square root. DistanceSquared3 and the dot product avoid that cost when
            // only comparisons are needed.
            return input.Length();
        }

        /// <summary>
        /// Distance between two vectors
        /// </summary>
        /// <param name="input1">First 3d vector (Reduce input)</param>
        /// <param name="input2">Second 3d vector</param>
        /// <returns>Distance in vector space</returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.distance", "Distance", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        [ReduceAttribute("flt.library.maths.vectors.3d.distance.reduce", MainParameterOrder.Head)]
        [ClosedDelegateAttribute("flt.library.maths.vectors.3d.distance.closed")]
        public static float Distance3(Vector3 input1, Vector3 input2)
        {
            // The first input is the reduce input, so the parameter order must be kept for the
            // reduce and closed-delegate variants.
            return Vector3.Distance(input1, input2);
        }

        /// <summary>
        /// Distance between two vectors squared
        /// </summary>
        /// <param name="input1">First 3d vector</param>
        /// <param name="input2">Second 3d vector</param>
        /// <returns>Distance in squared vector space</returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.distancesquared", "DistanceSquared", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float DistanceSquared3(Vector3 input1, Vector3 input2)
        {
            // This skips the square root. For example, (1,2,2) from the origin gives 9 rather than
            // 3.
            return Vector3.DistanceSquared(input1, input2);
        }

        /// <summary>
        /// Reflection of direction over another direction
        /// </summary>
        /// <param name="input">Input direction</param>
        /// <param name="normal">direction to reflect over</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.reflect", "Reflect", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Reflect3(Vector3 input, [Default(new float[] { 0.0f, 1.0f, 0.0f })] Vector3 normal)
        {
            // The reflection is input - 2 * dot(input, normal) * normal, which assumes a
            // unit-length normal. With the default up normal, (1,-1,0) becomes (1,1,0).
            return Vector3.Reflect(input, normal);
        }

        /// <summary>
        /// Gets barycentric orientation in 3d  space of three vectors to a given point of two directional control.
        /// </summary>
        /// <param name="input1">First Vector 3</param>
        /// <param name="input2">Second Vector 3</param>
        /// <param name="input3">Third Vector 3</param>
        /// <param name="amount1">Point in the space of Vector 1 to Vector 2</param>
        /// <param name="amount2">Point in the space of Vector 1 to Vector 3</param>
        /// <returns>Barycentric coordinates in 3D space in vector 3</returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.barycentric", "Barycentric", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Barycentric(
            [Default(new float[] { -1.0f, 0.0f, 0.0f })] Vector3 input1, 
            [Default(new float[] { 0.0f, 1.0f, 0.0f })] Vector3 input2, 
            [Default(new float[] { 1.0f, 0.0f, 0.0f })] Vector3 input3, 
            float amount1 = 0.5f, 
            float amount2 = 0.5f)
        {
            // SharpDX returns input1 + amount1 * (input2 - input1) + amount2 * (input3 - input1).
            // With the defaults this is (-1,0,0) + 0.5*(1,1,0) + 0.5*(2,0,0) = (0.5,0.5,0).
            return Vector3.Barycentric(input1, input2, input3, amount1, amount2);
        }

        /// <summary>
        /// Transforms direction into spherical polar form, having pitch, yaw and length of the vector.
        /// </summary>
        /// <param name="input">Vector space direction.</param>
        /// <param name="pitch">Vertical angle.</param>
        /// <param name="yaw">Horizontal angle.</param>
        /// <param name="length">Length of the direction.</param>
        [MetadataAttribute("flt.library.maths.vectors.3d.polar", "Polar", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static void Polar([Default(new float[] { 0.0f, 0.0f, -1.0f })] Vector3 input, out float pitch, out float yaw, out float length)
        {
            // MathUtils.Polar packs its result into a vector, and the component order below
            // defines which output carries what.
            var cartesian = MathUtils.Polar(input);
            // X is read as pitch, Y as yaw and Z as length. Cartesian takes them back in that same
            // order, so the two nodes stay inverse to each other.
            pitch = cartesian.X;
            yaw = cartesian.Y;
            length = cartesian.Z;
        }

        /// <summary>
        /// Transforms pitch, yaw and length into vector3d space.
        /// </summary>
        /// <param name="pitch">Vertical angle.</param>
        /// <param name="yaw">Horizontal angle.</param>
        /// <param name="length">Length of the direction.</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.cartesian", "Cartesian", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Cartesian(float pitch, float yaw, float length = 1.0f)
        {
            // The default length of 1 yields a unit direction for the given pitch and yaw.
            return MathUtils.Cartesian(pitch, yaw, length);
        }

        /// <summary>
        /// Linear interpolation between two vectors
        /// </summary>
        /// <param name="input1">First Vector 3</param>
        /// <param name="input2">Second Vector 3</param>
        /// <param name="amount">Interpolation amount</param>
        /// <returns>interpolation</returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.lerp", "Lerp", "3d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Lerp2(Vector3 input1, Vector3 input2, float amount)
        {
            // Amount is not clamped, so values outside 0..1 extrapolate along the line through the
            // two inputs.
            return Vector3.Lerp(input1, input2, amount);
        }

        /// <summary>
        /// Transforms 3d vector
        /// </summary>
        /// <param name="transformIn">Spatial transform to use</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.transformcoordinate", "TransformCoordinate", "3d", Author = "Seldavik")]
        [OperatorAttribute(false)]
        [SlicewiseAttribute(false)]
        public static Vector3 TransformCoordinate(Matrix transformIn, float x, float y, float z)
        {
            // The full matrix is applied, including translation, followed by the divide by the
            // resulting w.
            return Vector3.TransformCoordinate(new Vector3(x, y, z), transformIn);
        }
        
        /// <summary>
        /// Transforms 3d vector
        /// </summary>
        /// <param name="transformIn">Spatial transform to use</param>
        /// <param name="position">Position or vector to transform</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.transformcoordinatevector", "TransformCoordinate", "3d", SubCategory ="Vector", Author = "Seldavik")]
        [OperatorAttribute(false)]
        [SlicewiseAttribute(false)]
        public static Vector3 TransformCoordinate(Matrix transformIn, Vector3 position)
        {
            // This is the vector form of the overload above. It keeps a separate metadata id so
            // both can be registered.
            return Vector3.TransformCoordinate(position, transformIn);
        }

        /// <summary>
        /// Transforms 3d vector
        /// </summary>
        /// <param name="transformIn">Spatial transform to use</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.transformnormal", "TransformNormal", "3d", Author = "Seldavik")]
        [OperatorAttribute(false)]
        [SlicewiseAttribute(false)]
        public static Vector3 TransformNormal(Matrix transformIn, float x, float y, float z)
        {
            // TransformNormal uses only the rotation and scale part of the matrix, so translation
            // has no effect. Use TransformCoordinate for positions.
            return Vector3.TransformNormal(new Vector3(x, y, z), transformIn);
        }

        /// <summary>
        /// Transforms 3d vector
        /// </summary>
        /// <param name="transformIn">Spatial transform to use</param>
        /// <param name="position">Position or vector to transform</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.3d.transformnormalvector", "TransformNormal", "3d", SubCategory = "Vector", Author = "Seldavik")]
        [OperatorAttribute(false)]
        [SlicewiseAttribute(false)]
        public static Vector3 TransformNormal(Matrix transformIn, Vector3 position)
        {
            // As above, translation is ignored, which suits directions rather than positions.
            return Vector3.TransformNormal(position, transformIn);
        }
    }
}
