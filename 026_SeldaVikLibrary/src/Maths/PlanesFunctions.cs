/*
 * Builds SharpDX Plane values and transforms them by a matrix, as stateless wrappers over Plane's
 * constructors and Plane.Transform.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Planes")]
    public static class PlanesFunctions
    {
        #region Join/Split
        [Metadata("flt.library.base.plane.joinpointnormal","Plane","Join",SubCategory ="PointNormal", Author="Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Plane PlaneJoin(Vector3 point,[Default(new[] { 0.0f, 1.0f, 0.0f })] Vector3 normal)
        {
            // This constructor derives the plane's distance term from the point, so the plane
            // passes through it with the given normal.
            return new Plane(point, normal);
        }

        [Metadata("flt.library.base.plane.joinpointw", "Plane", "Join", SubCategory = "Point W", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Plane PlaneJoinW(Vector3 point, float w)
        {
            // This constructor takes the vector as the plane's normal and w as its D term, so the
            // vector is not used as a point on the plane.
            return new Plane(point, w);
        }
        #endregion

        #region Transform
        [Metadata("flt.library.base.plane.applytransform", "ApplyTransform", "Plane", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Plane TransformPlane(Plane plane, Matrix transform)
        {
            return Plane.Transform(plane, transform);
        }

        #endregion
    }
}
