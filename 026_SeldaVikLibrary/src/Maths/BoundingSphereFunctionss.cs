/*
 * Operators on SharpDX BoundingSphere. They build a sphere from a position and radius, split it
 * back into those values through out parameters, convert it with an AsMatrix extension and test
 * whether a point lies inside. Splitting a joined sphere gives back the same position and radius.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;


namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("BoundingSphere")]
    public static class BoundingSphereFunctionss
    {
        [Metadata("flt.library.maths.boundingsphere.join", Name = "BoundingSphere", Category = "Join", Author = "Seldavik")]
        [Operator, Slicewise(false), ViewportDisplay]
        public static BoundingSphere JoinSphere([ViewportTool(ViewportToolType.Translate), Name("Position")]Vector3 p, [Default(0.5f), Name("Radius")] float r)
        {
            // The radius defaults to 0.5 when unset.
            return new BoundingSphere(p, r);
        }

        [Metadata("flt.library.maths.boundingsphere.split", Name = "BoundingSphere", Category = "Split", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static void SplitSphere(BoundingSphere input, [Name("Position")]out Vector3 p, [Default(0.5f), Name("Radius")] out float r)
        {
            // Both out values must be assigned before the method returns; they are the sphere's
            // center and radius as stored.
            p = input.Center;
            r = input.Radius;
        }
        [Metadata("flt.library.maths.boundingsphere.tomatrix", Name = "AsMatrix", Category = "BoundingSphere", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static Matrix AsMatrix(BoundingSphere input)
        {
            return input.AsMatrix();
        }

        [Metadata("flt.library.maths.boundingsphere.containspoint", Name = "Contains", Category = "BoundingSphere", SubCategory = "Point", Author = "Seldavik")]
        [Operator, Slicewise(false), ClosedDelegate("flt.library.maths.boundingsphere.containspoint.closeddelegate")]
        public static bool ContainsPoint(BoundingSphere input, Vector3 point)
        {
            // As with the box version, the local point copy is passed by ref, and only
            // ContainmentType.Contains yields true.
            return input.Contains(ref point) == ContainmentType.Contains;
        }
    }
}
