/*
 * Computes a left-handed view matrix from a position and a viewing direction rather than a target
 * point. The defaults place the camera at (0, 0, -2) looking along +Z, toward the origin.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.DX11.Cameras
{
    public class LookToView
    {
        public LookToView()
        {
            Position = new Vector3(0, 0, -2);
            Direction = Vector3.UnitZ;
            Up = Vector3.UnitY;

        }

        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 Up { get; set; }


        [IgnoreAttribute]
        public Matrix View
        {
            get 
            {
                return MathUtils.LookToLH(Position, Direction, Up);
            }
        }
    }
}
