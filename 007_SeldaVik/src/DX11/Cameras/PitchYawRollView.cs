/*
 * Builds a view matrix from yaw, pitch and roll angles, followed by a translation along Z by the
 * negated Zoom.
 */
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.DX11.Cameras
{
    public class PitchYawRollView
    {
        public PitchYawRollView()
        {
            Zoom =-2f; //negative is front
        }

        public float Zoom { get; set; }
        public float Pitch { get; set; }
        public float Yaw { get; set; }
        public float Roll { get; set; }

        [IgnoreAttribute]
        public Matrix View
            {
            get 
                {
                    // With SharpDX's row-vector order the rotation applies first. The default Zoom
                    // of -2 translates by (0, 0, 2), so with no rotation the origin ends up 2
                    // units along +Z.
                    return Matrix.RotationYawPitchRoll(Yaw, Pitch, Roll) *
                    Matrix.Translation(0, 0, -Zoom);
            }
    }
}
}
