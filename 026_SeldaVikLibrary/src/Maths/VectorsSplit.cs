using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Splits vectors into individual components
    /// </summary>
    [FunctionLibrary("VectorNodes")]
    public static class VectorsSplit
    {
        //Split 2 dimensional vectors components

        /// <summary>
        /// Splits 2d vector into individual components in X,Y space.
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.xy.split", "Vector", "2d", SubCategory = "Split", Author = "Seldavik", Help = "Splits X Y components of a 2d vector")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static void Vector2dSplit(Vector2 input, out float x, out float y)
        {
            // Each output is a plain copy of one component. Writing all out parameters is required
            // before returning.
            x = input.X;
            y = input.Y;
        }

        //Split 3 dimensional vectors components

        /// <summary>
        /// Splits 3d vector into individual components in X,Y,Z space.
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.xyz.split", "Vector", "3d", SubCategory = "Split", Author = "Seldavik", Help = "Splits X Y Z components of a 3d vector")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static void Vector3dSplit(Vector3 input, out float x, out float y, out float z)
        {
            // Components are written in the X, Y, Z order of the out parameters.
            x = input.X;
            y = input.Y;
            z = input.Z;
        }

        /// <summary>
        /// Splits 3d vector into individual components in XY,Z space.
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <param name="xy">X and Y</param>
        /// <param name="z">Z</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.xy-z.split", "xy-z", "3d", SubCategory = "Split", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static void xy(Vector3 input, [Name("XY")]out Vector2 xy, out float z)
        {
            // Every out parameter, including both fields of the out struct, must be assigned
            // before the method returns.
            xy.X = input.X;
            xy.Y = input.Y;
            z = input.Z;
        }

        /// <summary>
        /// Splits 3d vector into individual components in XZ,Y space.
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <param name="xz">X and Z</param>
        /// <param name="y">Y</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.xz-y.split", "xz-y", "3d", SubCategory = "Split", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static void xz(Vector3 input, [Name("XZ")]out Vector2 xz, out float y)
        {
            // The pair takes X and Z, matching the xz join, so a split followed by a join restores
            // the input. For example, (1,5,2) gives xz (1,2) and y 5.
            xz.X = input.X;
            xz.Y = input.Z;
            y = input.Y;
        }

        /// <summary>
        /// Splits 3d vector into individual components in X,YZ space.
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <param name="x">X</param>
        /// <param name="yz">Y and Z</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.x-yz.split", "x-yz", "3d", SubCategory = "Split", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static void xz(Vector3 input, out float x, [Name("YZ")]out Vector2 yz)
        {
            // The pair takes Y and Z. For example, (1,2,3) gives x 1 and yz (2,3).
            x = input.X;
            yz.X = input.Y;
            yz.Y = input.Z;
        }

        //Split 4 dimensional vectors components

        /// <summary>
        /// Splits 4d vector into individual components in X,Y,Z,W space.
        /// </summary>
        /// <param name="input">Input vector</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        /// <param name="w">W</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.maths.vectors.xyzw.split", "Vector", "4d", SubCategory = "Split", Author = "Seldavik", Help = "Splits X Y Z W components of a 4d vector")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static void Vector4dSplit(Vector4 input, out float x, out float y, out float z, out float w)
        {
            // Components are written in the X, Y, Z, W order of the out parameters.
            x = input.X;
            y = input.Y;
            z = input.Z;
            w = input.W;
        }
    }
}
