/*
 * Builds 3D and 2D affine matrices from translation, scale and a rotation given in degrees, or in
 * turns when Cyclic is set.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public sealed class Transformation2d
    {
        public Transformation2d()
        {
            Scale = new Vector2(1);
        }

        public Vector2 Translation;
        public Vector2 Scale;
        public float Rotation;
        public bool Cyclic = false;

        [Ignore]
        public Matrix Transform
        {
            get
            {
                float rot = Rotation;
                // 0.0174533 is about pi/180, so 90 degrees becomes 1.5708 radians; Cyclic 0.25
                // gives the same angle.
                if (Cyclic) rot = rot * MathUtil.TwoPi;
                else rot = rot * 0.0174533f;
                // Row-vector order: scale first, then rotate about the origin, then translate.
                return Matrix.Scaling(Scale.X, Scale.Y, 1) * Matrix.RotationZ(rot) * Matrix.Translation(Translation.X, Translation.Y, 0);
            }
        }

        [Ignore]
        public Matrix3x2 Transform2d
        {
            get
            {
                float rot = Rotation;
                // As in Transform, the non-cyclic path converts degrees with pi/180.
                if (Cyclic) rot = rot * MathUtil.TwoPi;
                else rot = rot * 0.0174533f;
                // Same order as Transform, for 2D drawing code that takes a Matrix3x2.
                return Matrix3x2.Scaling(Scale.X, Scale.Y) * Matrix3x2.Rotation(rot) * Matrix3x2.Translation(Translation.X, Translation.Y);
            }
        }
    }
}
