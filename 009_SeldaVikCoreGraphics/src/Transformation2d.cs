/*
 * Holds a 2D translation, scale and rotation and produces the same transform in two forms: a 4x4
 * matrix that rotates about Z, and a Matrix3x2. Both getters convert Rotation the same way, and
 * the two results match only while those conversions stay identical.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public sealed class Transformation2d
    {
        public Vector2 Translation;
        public Vector2 Scale;
        public float Rotation;
        public bool Cyclic;

        public Transformation2d()
        {
            Scale = new Vector2(1f);
        }

        [Ignore]
        public Matrix Transform
        {
            get
            {
                float r = Rotation;
                if (Cyclic)
                {
                    // In cyclic mode 1.0 is one full turn; otherwise Rotation is in degrees, so 90
                    // becomes about 1.5708 radians.
                    r *= 6.2831855f;
                }
                else
                {
                    r *= 0.0174533f;
                }

                // The order is scale, then rotation, then translation; a Z scale of 1 and a Z
                // offset of 0 leave depth untouched.
                return Matrix.Scaling(Scale.X, Scale.Y, 1.0f) *
                       Matrix.RotationZ(r) *
                       Matrix.Translation(Translation.X, Translation.Y, 0.0f);
            }
        }

        [Ignore]
        public Matrix3x2 Transform2d
        {
            get
            {
                float r = Rotation;
                if (Cyclic)
                {
                    r *= 6.2831855f;
                }
                else
                {
                    r *= 0.0174533f;
                }

                // Uses the same order as Transform, giving the 2D affine form without the Z row
                // and column.
                return Matrix3x2.Scaling(Scale.X, Scale.Y) *
                       Matrix3x2.Rotation(r) *
                       Matrix3x2.Translation(Translation.X, Translation.Y);
            }
        }
    }
}
