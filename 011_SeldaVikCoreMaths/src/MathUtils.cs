using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    public static class MathUtils
    {
        /// <summary>
        /// Point at t (0 to 1) on the cubic Bezier curve from p0 to p3 with control points p1, p2.
        /// </summary>
        public static Vector2 EvaluateBezier(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            var u = 1 - t;
            return (u * u * u) * p0 + (3 * u * u * t) * p1 + (3 * u * t * t) * p2 + (t * t * t) * p3;
        }

        /// <summary>
        /// Interpolates across a square whose corners are p00 (0,0), p10 (1,0), p01 (0,1) and
        /// p11 (1,1): first along x on both edges, then along y between them.
        /// </summary>
        public static Vector2 BilinearInterpolation(Vector2 p00, Vector2 p10, Vector2 p01, Vector2 p11, float x, float y)
        {
            Vector2 bottom = Vector2.Lerp(p00, p10, x);
            Vector2 top = Vector2.Lerp(p01, p11, x);
            return Vector2.Lerp(bottom, top, y);
        }

        /// <summary>
        /// Degrees to radians: multiply an angle in degrees by this.
        /// </summary>
        public const float Deg2Rad = (float)(Math.PI / 180.0);

        /// <summary>
        /// Wraps any index, negative ones included, into [0, count): -1 gives count - 1.
        /// </summary>
        public static int InfiniteModIndexer(this int index, int count)
        {
            return Utilities.InfiniteModIndexer(index, count);
        }

        /// <summary>
        /// Modulo whose result takes the sign of the divisor, so -1 mod 3 gives 2.
        /// </summary>
        public static int Zmod(int value, int modulo)
        {
            int mod = value % modulo;
            return (mod != 0 && (mod < 0) != (modulo < 0)) ? mod + modulo : mod;
        }

        /// <summary>
        /// Integer division rounding up, e.g. the thread groups for a count: 10 by 4 gives 3.
        /// </summary>
        public static int iDivUp(int value, int divisor)
        {
            return (value + divisor - 1) / divisor;
        }

        public static int AbsDiff(int a, int b)
        {
            return Math.Abs(a - b);
        }

        /// <summary>
        /// Interpolates each axis by its own amount.
        /// </summary>
        public static Vector3 Lerp(Vector3 from, Vector3 to, Vector3 amount)
        {
            return new Vector3(
                from.X + (to.X - from.X) * amount.X,
                from.Y + (to.Y - from.Y) * amount.Y,
                from.Z + (to.Z - from.Z) * amount.Z);
        }

        /// <summary>
        /// Left-handed view matrix at position looking along direction.
        /// </summary>
        public static Matrix LookToLH(Vector3 position, Vector3 direction, Vector3 up)
        {
            return Matrix.LookAtLH(position, position + direction, up);
        }

        /// <summary>
        /// Direction to (pitch, yaw, length), angles in radians: pitch up from the XZ plane, yaw
        /// about Y from +Z towards +X. The inverse of Cartesian.
        /// </summary>
        public static Vector3 Polar(Vector3 direction)
        {
            float length = direction.Length();
            if (length == 0)
                return Vector3.Zero;

            float pitch = (float)Math.Asin(MathUtil.Clamp(direction.Y / length, -1f, 1f));
            float yaw = (float)Math.Atan2(direction.X, direction.Z);
            return new Vector3(pitch, yaw, length);
        }

        /// <summary>
        /// (pitch, yaw, length), angles in radians, to a direction. The inverse of Polar.
        /// </summary>
        public static Vector3 Cartesian(float pitch, float yaw, float length)
        {
            float cosPitch = (float)Math.Cos(pitch);
            return new Vector3(
                length * cosPitch * (float)Math.Sin(yaw),
                length * (float)Math.Sin(pitch),
                length * cosPitch * (float)Math.Cos(yaw));
        }

        /// <summary>
        /// (pitch, yaw, roll) in radians of a rotation, so that
        /// Quaternion.RotationYawPitchRoll(yaw, pitch, roll) gives it back.
        /// </summary>
        public static Vector3 ToEuler(Quaternion rotation)
        {
            Matrix m = Matrix.RotationQuaternion(rotation);
            float pitch = (float)Math.Asin(MathUtil.Clamp(-m.M32, -1f, 1f));
            float yaw;
            float roll;
            if (Math.Abs(m.M32) < 0.9999f)
            {
                yaw = (float)Math.Atan2(m.M31, m.M33);
                roll = (float)Math.Atan2(m.M12, m.M22);
            }
            else
            {
                // Looking straight up or down: yaw and roll turn about the same axis, all goes to yaw.
                yaw = (float)Math.Atan2(-m.M13, m.M11);
                roll = 0;
            }
            return new Vector3(pitch, yaw, roll);
        }

        /// <summary>
        /// Squared distance on the unit square wrapped at its edges (a torus).
        /// </summary>
        public static float ToroidalDistanceSquared(Vector2 a, Vector2 b)
        {
            float dx = Wrapped(a.X - b.X);
            float dy = Wrapped(a.Y - b.Y);
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Squared distance in the unit cube wrapped at its faces.
        /// </summary>
        public static float ToroidalDistanceSquared(Vector3 a, Vector3 b)
        {
            float dx = Wrapped(a.X - b.X);
            float dy = Wrapped(a.Y - b.Y);
            float dz = Wrapped(a.Z - b.Z);
            return dx * dx + dy * dy + dz * dz;
        }

        private static float Wrapped(float difference)
        {
            float d = Math.Abs(difference);
            return d > 0.5f ? 1f - d : d;
        }

        /// <summary>
        /// Crossing point of the line through a0 and a1 with the line through b0 and b1; false
        /// when they are parallel.
        /// </summary>
        public static bool IntersectLine(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 intersection)
        {
            Vector2 da = a1 - a0;
            Vector2 db = b1 - b0;
            float denominator = da.X * db.Y - da.Y * db.X;
            if (Math.Abs(denominator) < 1e-12f)
            {
                intersection = Vector2.Zero;
                return false;
            }

            Vector2 d = b0 - a0;
            float t = (d.X * db.Y - d.Y * db.X) / denominator;
            intersection = a0 + da * t;
            return true;
        }
    }
}
