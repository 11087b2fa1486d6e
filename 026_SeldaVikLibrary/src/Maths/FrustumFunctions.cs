/*
 * Builds SharpDX BoundingFrustum values from matrices, splits them into their six planes, and
 * answers containment and sizing questions about them. A frustum is made either from one combined
 * matrix or from separate view and projection matrices, and is then passed by value into the other
 * functions. The three Intersects overloads share one rule: any containment result other than
 * Disjoint counts as a hit.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;
using System.Linq;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Core.Maths;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Frustum")]
    public static class FrustumFunctions
    {
        #region Join / Split
        [Metadata("flt.library.base.frustum.joinmatrix", "Frustum", "Join", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static BoundingFrustum JoinFrustum(Matrix Matrix)
        {
            // Planes are extracted from the given matrix. A projection alone yields a frustum in
            // view space, while a view·projection product yields one in the view matrix's source
            // space.
            return new BoundingFrustum(Matrix);
        }
        [Metadata("flt.library.base.frustum.joinvp", "Frustum", "Join", SubCategory ="View Projection",Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]

        public static BoundingFrustum JoinFrustum(Matrix View, Matrix Projection)
        {
            // Operand order matters: SharpDX uses row vectors, so View*Projection applies the view
            // first, and swapping the operands gives a different matrix.
            return new BoundingFrustum(View*Projection);
        }
        [Metadata("flt.library.base.frustum.getplanes","FrustumPlanes","Split",Author="Seldavik",Help="")]
        [Operator(false)]
        [Slicewise(false)]
        public static void SplitFrustumPlanes(BoundingFrustum Frustum, out Plane Top, out Plane Bottom, out Plane Left, out Plane Right, out Plane Front, out Plane Back)
        {
            Top = Frustum.Top;
            Bottom = Frustum.Bottom;
            Left = Frustum.Left;
            Right = Frustum.Right;
            // The Near and Far planes are exposed under the names Front and Back.
            Front = Frustum.Near;
            Back = Frustum.Far;
        }

        #endregion

        #region Intersections
        [Metadata("flt.library.base.frustum.spherecontains", "FrustumSphere", "Containment", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool Intersects(
            [Name("Frustum")] BoundingFrustum b,
            [Name("Sphere")] BoundingSphere s)
        {
            // Contains returns Disjoint, Intersects or Contains; folding the last two together
            // means a sphere that only touches the frustum still returns true.
            return (b.Contains(ref s) != ContainmentType.Disjoint);
        }

        [Metadata("flt.library.base.frustum.containspoint", "FrustumPoint", "Containment", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool Intersects(
            [Name("Frustum")] BoundingFrustum b,
            [Name("Point")] Vector3 p)
        {
            return (b.Contains(ref p) != ContainmentType.Disjoint);
        }

        [Metadata("flt.library.base.frustum.containsbox", "FrustumBox", "Containment", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static bool Intersects(
            [Name("Frustum")] BoundingFrustum b,
            [Name("Box")] BoundingBox box)
        {
            // Boxes follow the same rule, so a box straddling a frustum plane counts as
            // intersecting. The ref argument is the local copy, so the caller's box is untouched.
            return (b.Contains(ref box) != ContainmentType.Disjoint);
        }
        #endregion

        #region Perspective Culling
        [Metadata("flt.library.base.frustum.sizefromdepth", "SizeFromDepth", "Frustum", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector2 SizeFromDepth(BoundingFrustum input, float Depth)
        {
            // Packs the cross-section's width into X and its height into Y at the given depth.
            return new Vector2(input.GetWidthAtDepth(Depth), input.GetHeightAtDepth(Depth));
        }



        [Metadata("flt.library.base.frustum.zoomtoextents", "ZoomToExtents", "Frustum", SubCategory = "Distance", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static float ZoomToExtents(BoundingFrustum input, BoundingBox boundingBox)
        {
            // Returns SharpDX's distance for shifting the frustum so the box fits in view.
            // ZoomToExtentsVector returns the same shift as a 3D vector.
            return input.GetZoomToExtentsShiftDistance(ref boundingBox);
        }


        [Metadata("flt.library.base.frustum.zoomtoextentsvector", "ZoomToExtents", "Frustum", SubCategory = "Vector", Author = "Seldavik", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 ZoomToExtentsVector(BoundingFrustum frustum, BoundingBox boundingbox)
        {
            return frustum.GetZoomToExtentsShiftVector(ref boundingbox);
        }
        #endregion
    }
}
