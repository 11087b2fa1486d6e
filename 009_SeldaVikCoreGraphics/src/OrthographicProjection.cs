/*
 * Keeps the bounds of an orthographic view volume as public fields. Each read of Projection builds
 * a left-handed off-center orthographic matrix from them.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public class OrthographicProjection
    {
        public float Left;
        public float Right;
        public float Top;
        public float Bottom;
        public float NearPlane;
        public float FarPlane;

        /// <summary>
        /// The defaults give a 20 by 20 box centred on the view axis, with depth from 0.2 to 100.
        /// </summary>
        public OrthographicProjection()
        {
            Left = -10f;
            Right = 10f;
            Top = 10f;
            Bottom = -10f;
            NearPlane = 0.2f;
            FarPlane = 100f;
        }

        [Ignore]
        public Matrix Projection
        {
            // OrthoOffCenterLH takes Bottom before Top.
            get { return Matrix.OrthoOffCenterLH(Left, Right, Bottom, Top, NearPlane, FarPlane); }   
        }
    }
}
