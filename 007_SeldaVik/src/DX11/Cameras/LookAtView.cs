/*
 * Holds a camera position, target and up vector, and computes a left-handed look-at view matrix
 * from them each time View is read. The defaults put the camera at (0, 0, -2) looking at the
 * origin with Y up.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core.Maths;

namespace SeldaVik.DX11.Cameras
{
    public class LookAtView
    {
        public LookAtView()
        {
            Position = new Vector3(0, 0, -2);
            Target = Vector3.Zero;
            Up = Vector3.UnitY;

        }

        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }
        public Vector3 Up { get; set; }


        [IgnoreAttribute]
        public Matrix View
            {
            get
                {
                return Matrix.LookAtLH(Position, Target, Up);
                }
            }
        }
}
