/*
 * Builds a left-handed look-at view matrix whose aim point is derived from Target and Position per
 * axis and then shifted. The defaults place the camera at (0, 0, -2) facing the origin with Y up.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.DX11.Cameras
{
    public class LookAtAxisView
    {
        public LookAtAxisView()
        {
            Position = new Vector3(0, 0, -2);
            Target = Vector3.Zero;
            Up = Vector3.UnitY;
            AxisLock = Vector3.Zero;
        }

        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }
        public Vector3 Up { get; set; }

        public Vector3 AxisLock { get; set; }

        public Vector3 Offset { get; set; }

        [IgnoreAttribute]
        public Matrix View
            {
            get { 
                // Target and Position are blended through MathUtils.Lerp with AxisLock as the
                // weight, then Offset is added; Offset is zero unless set.
                Vector3 t = MathUtils.Lerp(Target, Position, AxisLock);
                t += Offset;
                return Matrix.LookAtLH(Position,t, Up); }
            }
        }
}
