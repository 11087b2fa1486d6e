using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Vector math operations
    /// </summary>
    [FunctionLibrary("VectorNodes")]
    public static class Vectors2Ops
    {
        /// <summary>
        /// Normalizes 2d vector
        /// </summary>
        /// <param name="input">Input vector 2</param>
        /// <returns>Normalized vector 2</returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.normalize", "Normalize", "2d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector2 Normalize2(Vector2 input)
        {
            // A zero-length input has no direction, so the result then depends on how SharpDX
            // handles a zero length.
            return Vector2.Normalize(input);
        }

        /// <summary>
        /// Length of a 2d vector
        /// </summary>
        /// <param name="input">Input vector 2</param>
        /// <returns>Length of vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.length", "Length", "2d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float Length2(Vector2 input)
        {
            // This takes a square root. Use Length only where the true distance is needed, and
            // prefer a squared form for comparisons.
            return input.Length();
        }

        /// <summary>
        /// Distance between two 2d vectors
        /// </summary>
        /// <param name="input1">First vector 2 (Reduce input)</param>
        /// <param name="input2">Second vector 2</param>
        /// <returns>Distance between two vectors</returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.distance", "Distance", "2d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        [ReduceAttribute("flt.library.maths.vectors.2d.distance.reduce", MainParameterOrder.Head)]
        [ClosedDelegateAttribute("flt.library.maths.vectors.2d.distance.closed")]
        public static float Distance(Vector2 input1, Vector2 input2)
        {
            // The first input is the one the reduce variant folds over, so swapping the two
            // parameters would change what a reduce node accumulates. The distance value itself is
            // symmetric.
            return Vector2.Distance(input1, input2);
        }

        /// <summary>
        /// Distance squared between two 2d vectors
        /// </summary>
        /// <param name="input1">First vector 2</param>
        /// <param name="input2">Second vector 2</param>
        /// <returns>Distance between two vectors</returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.distancesquared", "DistanceSquared", "2d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float DistanceSquared(Vector2 input1, Vector2 input2)
        {
            // This skips the square root, so it suits comparing or sorting distances. For example,
            // (0,0) and (3,4) give 25 rather than 5.
            return Vector2.DistanceSquared(input1, input2);
        }

        /// <summary>
        /// Linear interpolation between two vectors
        /// </summary>
        /// <param name="input1">First Vector 2</param>
        /// <param name="input2">Second Vector 2</param>
        /// <param name="amount">Interpolation amount</param>
        /// <returns>interpolation</returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.lerp", "Lerp", "2d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector2 Lerp2(Vector2 input1, Vector2 input2, float amount)
        {
            // SharpDX computes input1 + (input2 - input1) * amount without clamping amount. An
            // amount of 2 from (0,0) to (1,0) therefore gives (2,0).
            return Vector2.Lerp(input1, input2, amount);
        }

        /// <summary>
        /// Bi-linear interpolation between four 2d vectors
        /// </summary>
        /// <param name="topLeft">Top Left</param>
        /// <param name="topRight">Top Right</param>
        /// <param name="bottomLeft">Bottom Left</param>
        /// <param name="bottomRight">Bottom Right</param>
        /// <param name="amount">Interpolation Amount</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.bilerp", "Bilinear", "2d", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector2 Bilinear(
            [Default(new float[] { 0.0f, 0.0f })] Vector2 topLeft,
            [Default(new float[] { 1.0f, 0.0f })] Vector2 topRight,
            [Default(new float[] { 0.0f, 1.0f })] Vector2 bottomLeft, 
            [Default(new float[] { 1.0f, 1.0f })] Vector2 bottomRight, 
            Vector2 amount)
        {
            // The amount components select along the two axes between the corners. The default
            // corners form the unit square, so with those defaults the result equals amount.
            return ValueMap.BiLerp(topLeft, topRight, bottomLeft, bottomRight, amount);
        }

        /// <summary>
        /// Transforms 2d vector
        /// </summary>
        /// <param name="transformIn">Spatial transform to use</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.transformcoordinate", "TransformCoordinate", "2d", Author = "Seldavik")]
        [OperatorAttribute(false)]
        [SlicewiseAttribute(false)]
        public static Vector2 TransformCoordinate(Matrix transformIn, float x, float y, float z)
        {
            // SharpDX TransformCoordinate applies the full matrix including translation and then
            // divides by the resulting w. This makes it suitable for points under a projection.
            Vector3 result = Vector3.TransformCoordinate(new Vector3(x, y, z), transformIn);
            return new Vector2(result.X, result.Y);
        }

        /// <summary>
        /// Transforms 2d vector
        /// </summary>
        /// <param name="transformIn">Spatial transform to use</param>
        /// <param name="position">Position or vector to transform</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.2d.transformcoordinatevector", "TransformCoordinate", "2d", SubCategory = "Vector", Author = "Seldavik")]
        [OperatorAttribute(false)]
        [SlicewiseAttribute(false)]
        public static Vector2 TransformCoordinate(Matrix transformIn, Vector2 position)
        {
            // This is the vector form of the overload above, and it shares the same perspective
            // divide. Its metadata id differs so both overloads can be registered as separate
            // nodes.
            return Vector2.TransformCoordinate(position, transformIn);
        }
    }
}
