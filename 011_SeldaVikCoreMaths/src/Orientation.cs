/*
 * Holds pitch, yaw and roll angles in degrees and builds a SharpDX quaternion from them.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    public struct Orientation
    {
        public float Pitch;
        public float Yaw;
        public float Roll;

        public Quaternion Quaternion
        {
            get
            {
                // Each angle is scaled to radians, e.g. 90 becomes about 1.5708.
                return Quaternion.RotationYawPitchRoll(
                            Yaw * 0.0174533f,
                            Pitch * 0.0174533f,
                            Roll * 0.0174533f);
            }
        }
    }
}
