/*
 * Keeps perspective frustum settings, with the field of view in degrees, and turns them into a
 * left-handed perspective matrix on each read of Projection.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// FOV in degree
    /// </summary>
    public sealed class PerspectiveProjection
    {
        public float FieldOfView;
        public float AspectRatio;
        public float NearPlane;
        public float FarPlane;

        public PerspectiveProjection()
        {
            FieldOfView = 45f;
            AspectRatio = 1f;
            NearPlane = 0.2f;
            FarPlane = 100f;
        }

        [Ignore]
        public Matrix Projection
        {
            get
            {
                // 0.0174533 is pi/180 rounded, so the default 45 degrees becomes about 0.785
                // radians before it reaches PerspectiveFovLH.
                return Matrix.PerspectiveFovLH(FieldOfView*0.0174533f, AspectRatio, NearPlane, FarPlane);
            }
        }
    }
}
