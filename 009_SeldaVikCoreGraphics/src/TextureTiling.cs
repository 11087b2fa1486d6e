/*
 * Builds a texture-coordinate matrix that applies offset, scale and rotation around the texture's
 * centre, with V flipped.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public sealed class TextureTiling
    {
        public Vector2 Offset;
        public Vector2 Scale;
        public float Rotation;
        public bool Cyclic;

        public TextureTiling()
        {
            Offset = Vector2.Zero;
            Scale = Vector2.One;
        }

        [Ignore]
        public Matrix Transform
        {
            get
            {
                float r = Rotation;
                if (Cyclic)
                {
                    // With Cyclic set, Rotation counts full turns, so 0.25 becomes a quarter turn;
                    // otherwise the value is used directly as radians.
                    r *= 6.2831855f;
                }

                var m = Matrix.Scaling(Scale.X, Scale.Y, 1f)
                    * Matrix.RotationZ(r)
                    * Matrix.Translation(Offset.X, Offset.Y, 0);

                // With row vectors the chain reads left to right: shift to the centre, flip Y,
                // scale, rotate, offset, shift back, flip Y again and move up by 1. With default
                // values, (u, v) comes out unchanged.
                m = Matrix.Translation(-0.5f, -0.5f, 0) 
                    * Matrix.Scaling(1, -1, 1) * m;

                m *= Matrix.Translation(0.5f, 0.5f, 0) 
                    * Matrix.Scaling(1, -1, 1)
                    * Matrix.Translation(0, 1, 0);

                return m;
            }
        }
    }
}
