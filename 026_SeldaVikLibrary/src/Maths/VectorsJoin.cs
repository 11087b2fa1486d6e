using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Joins individual components to vectors
    /// </summary>
    [FunctionLibrary("VectorNodes")]
    public static class VectorsJoin
    {
        /// <summary>
        /// Joins two components to 2d vector, working in X,Y space.
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <returns>2d vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.xy.join","Vector","2d",SubCategory = "Join", Author = "Seldavik", Help = "Joins X Y components to build a 2d vector")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector2 Vector2dJoin(float x, float y)
        {
            // The components are placed in argument order: x, then y.
            return new Vector2(x, y);
        }

        /// <summary>
        /// Joins three components to 3d vector, working in X,Y,Z space.
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        /// <returns>3d vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.xyz.join", "Vector", "3d", SubCategory = "Join", Author = "Seldavik", Help = "Joins X Y Z components to build a 3d vector")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Vector3dJoin(float x, float y, float z)
        {
            // The components are placed in argument order: x, y, then z.
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Joins four components to 4d vector, working in X,Y,Z,W space.
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="z">Z</param>
        /// <param name="w">W</param>
        /// <returns>4d vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.xyzw.join", "Vector", "4d", SubCategory = "Join", Author = "Seldavik", Help = "Joins X Y Z W components to build a 4d vector")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector4 Vector4dJoin(float x, float y, float z, float w = 1)
        {
            // A w of 1 makes the result behave as a point under a 4x4 matrix, picking up
            // translation. A w of 0 would make it a direction.
            return new Vector4(x, y, z, w);
        }

        /// <summary>
        /// Joins XY and Z components to 3d vector, working in XY,Z space.
        /// </summary>
        /// <param name="xy">XY</param>
        /// <param name="z">Z</param>
        /// <returns>3d vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.xy-z.join", "xyZ", "3d",SubCategory = "Join", Author = "Seldavik", Help = "Joins XY Z components to build a 3d vector")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Vector3dxyZJoin([Name("XY")]Vector2 xy, float z)
        {
            // XY fills X and Y, and z becomes Z.
            return new Vector3(xy, z);
        }

        /// <summary>
        /// Joins XZ and Y components to 3d vector, working in XZ,Y space.
        /// </summary>
        /// <param name="xz">XZ</param>
        /// <param name="y">Y</param>
        /// <returns>3d vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.xz-y.join", "xzY", "3d", SubCategory = "Join", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Vector3dxYzJoin([Name("XZ")]Vector2 xz, float y)
        {
            // The second component of the pair goes to Z, not Y. For example, xz (1,2) with y 5
            // gives (1,5,2). The pair order must match the xz split.
            return new Vector3(xz.X, y, xz.Y);
        }

        /// <summary>
        /// Joins X and YZ components to 3d vector, working in X,YZ space.
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="yz">YZ</param>
        /// <returns>3d vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.x-yz.join", "Xyz", "3d", SubCategory = "Join", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector3 Vector3dxYzJoin(float x, [Name("YZ")]Vector2 yz)
        {
            // The pair fills Y and Z. For example, x 1 with yz (2,3) gives (1,2,3).
            return new Vector3(x, yz.X, yz.Y);
        }

        /// <summary>
        /// Joins XYZ and W components to 4d vector, working in XYZ,W space.
        /// </summary>
        /// <param name="xyz">XYZ</param>
        /// <param name="w">W</param>
        /// <returns>4d vector</returns>
        [MetadataAttribute("flt.library.maths.vectors.xyz-w.join", "xyzW", "4d", SubCategory = "Join", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector4 Vector4dxyzWJoin([Name("XYZ")]Vector3 xyz,float w)
        {
            // The XYZ parts are copied through and w is appended as the fourth component.
            return new Vector4(xyz,w);
        }
    }
}
