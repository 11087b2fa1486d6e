using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Segment between two points, laid out as six packed floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LineSegment3
    {
        public Vector3 Start, End;

        public LineSegment3(Vector3 start, Vector3 end)
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// The rotation that turns +Y onto the direction from Start to End, about the axis normal
        /// to both. A segment along -Y turns half a turn about X; a zero-length one gives identity.
        /// </summary>
        public Matrix AxisAngleMatrix()
        {
            Vector3 direction = End - Start;
            if (direction.LengthSquared() == 0)
                return Matrix.Identity;
            direction.Normalize();

            Vector3 axis = Vector3.Cross(Vector3.UnitY, direction);
            float dot = Vector3.Dot(Vector3.UnitY, direction);
            if (axis.LengthSquared() < 1e-12f)
                return dot > 0 ? Matrix.Identity : Matrix.RotationX(MathUtil.Pi);

            axis.Normalize();
            float angle = (float)Math.Acos(MathUtil.Clamp(dot, -1f, 1f));
            return Matrix.RotationAxis(axis, angle);
        }
    }
}
