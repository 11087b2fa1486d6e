/*
 * Describes a 3D object transform built from translation, Euler rotation and scale. Each read of
 * Transform composes these into a world matrix.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Angle in degrees.
    /// </summary>
    public sealed class Transformation
    {
        private Vector3 scale;
        public Vector3 Translation;
        public Vector3 Rotation;
        public bool Cyclic;
        public bool LockScale;

        public Transformation()
        {
            Scale = new Vector3(1f);
        }

        public Vector3 Scale
        {
            // LockScale forces unit scale on read but keeps the stored value, so clearing the flag
            // restores the earlier scale.
            get { return LockScale ? Vector3.One : scale; }
            set { scale = value; }
        }

        /// <summary>
        /// Euler angles being used as yaw (Y), pitch (X), roll (Z)
        /// </summary>
        [Ignore]
        public Matrix Transform
        {
            get
            {
                Vector3 rot = Rotation;
                if (Cyclic)
                {
                    // Cyclic treats Rotation as fractions of a full turn, so 0.5 is 180 degrees;
                    // otherwise degrees are converted with pi/180.
                    rot *= 6.2831855f;
                }
                else
                {
                    rot *= 0.0174533f;
                }

                // Row-vector order applies scale first, then rotation, then translation. Yaw comes
                // from rot.Y, pitch from rot.X and roll from rot.Z.
                var mat = Matrix.Scaling(Scale) *
                          Matrix.RotationYawPitchRoll(rot.Y, rot.X, rot.Z) *
                          Matrix.Translation(Translation);

                return mat;
            }
        }
    }
}
