/*
 * Tests a SharpDX BoundingBox against a BoundingFrustum for the BoundingBox function library.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("BoundingBox")]
    public static class BoundingFrustumFunctions
    {
        [Metadata("flt.library.maths.boundingfrustum.containsbox", Name = "FrustumBoxTest", Category = "Math", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static bool FrustumTest(BoundingFrustum frustum, BoundingBox box)
        {
            // Any result other than Disjoint counts, so a box that only partly overlaps the
            // frustum (Intersects) returns true, as does one fully inside.
            return frustum.Contains(ref box) != ContainmentType.Disjoint;
        }
    }
}
