/*
 * Builds a UV transform from offset, scale and rotation that acts about the texture centre, with V
 * flipped during the transform.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public sealed class TextureTiling
    {
        public TextureTiling()
        {
            Offset = Vector2.Zero;
            Scale = Vector2.One;
        }

        public Vector2 Offset;
        public Vector2 Scale;
        public float Rotation;
        public bool Cyclic = false;

        [Ignore]
        public Matrix Transform
        {
            get
            {
                float rot = Rotation;
                if (Cyclic) rot = rot * MathUtil.TwoPi;
                // Non-cyclic Rotation is used as radians. Cyclic treats it as turns, so 0.25
                // becomes a quarter turn.
                Matrix matrix = Matrix.Scaling(Scale.X, Scale.Y, 1) * Matrix.RotationZ(rot) * Matrix.Translation(Offset.X, Offset.Y, 0);
                // The wrapping moves (0.5, 0.5) to the origin with V flipped and then undoes both,
                // so the defaults give identity: v maps to -(v-0.5) and back to v.
                matrix = Matrix.Translation(-0.5f, -0.5f, 0) * Matrix.Scaling(1, -1, 1) * matrix;
                matrix = matrix * (Matrix.Translation(0.5f, 0.5f, 0) * Matrix.Scaling(1, -1, 1) * Matrix.Translation(0, 1, 0));
                return matrix;
            }
        }

        public static void ApplyToMatrix(ref Matrix m)
        {
            // Applies the same centre-and-flip wrapping to any matrix in place.
            m = Matrix.Translation(-0.5f, -0.5f, 0) * Matrix.Scaling(1, -1, 1) * m;
            m = m * (Matrix.Translation(0.5f, 0.5f, 0) * Matrix.Scaling(1, -1, 1) * Matrix.Translation(0, 1, 0));
        }

    }
}
