/*
 * Wraps System.Math trigonometry for single floats. Sin, Cos and Tan multiply their input by
 * MathUtils.Deg2Rad before the call, while ATan2 multiplies its radian result by a fixed factor.
 * The two LatLong functions turn a pair of angles into a point on the unit sphere, and the Vector2
 * form repeats the float form's arithmetic with X as latitude and Y as longitude.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Runtime.CompilerServices;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Trigonometry")]
    public static class Trigonometry
    {
        [Metadata("flt.library.base.trigonometry.sin", "Sin", "Value", Author = "Seldavik", Help = "Gets sin of the current value")]
        [Operator(false), Slicewise(false)]
        [ClosedDelegate("flt.library.base.trigonometry.sin.closeddelegate")]
        public static float Sin(float input)
        {
            return (float)Math.Sin(input * MathUtils.Deg2Rad);
        }

        [Metadata("flt.library.base.trigonometry.cos", "Cos", "Value", Author = "Seldavik", Help = "Gets Cos of the current value")]
        [Operator(false), Slicewise(false)]
        [ClosedDelegate("flt.library.base.trigonometry.cos.closeddelegate")]
        public static float Cos(float input)
        {
            return (float)Math.Cos(input * MathUtils.Deg2Rad);
        }

        [Metadata("flt.library.base.trigonometry.tan", "Tan", "Value", Author = "Seldavik", Help = "Gets Tangent of the current value")]
        [Operator(false), Slicewise(false)]
        [ClosedDelegate("flt.library.base.trigonometry.tan.closeddelegate")]
        public static float Tan(float input)
        {
            return (float)Math.Tan(input * MathUtils.Deg2Rad);
        }

        [Metadata("flt.library.base.trigonometry.atan2", "Atan2", "Value", Author = "Seldavik", Help = "Gets Tangent of the current value")]
        [Operator(false), Slicewise(false)]
        [ClosedDelegate("flt.library.base.trigonometry.atan2.closeddelegate")]
        public static float ATan2(float x, float y)
        {
            // Arguments go to Math.Atan2 as (y, x), so x is the horizontal component: x = 1, y = 0
            // gives 0, and x = 0, y = 1 gives π/2 radians before scaling. The cast to float binds
            // before the multiply.
            return (float)Math.Atan2(y, x) * 57.29578f;
        }

        [Metadata("flt.library.base.trigonometry.latlong", "LatLong", "3d", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Vector3 latlong(float latitude, float longitude)
        {
            float x_rad = latitude * MathUtils.Deg2Rad;
            float y_rad = longitude * MathUtils.Deg2Rad;

            float x1 = (float)Math.Cos(x_rad);
            float y1 = (float)Math.Cos(y_rad);
            float x2 = (float)Math.Sin(x_rad);
            float y2 = (float)Math.Sin(y_rad);

            // y is sin(latitude), and the horizontal radius cos(latitude) is split between x (cos
            // longitude) and z (sin longitude), so the length is 1 up to rounding. Example:
            // latitude 0 and longitude 0 give (1, 0, 0), and any latitude whose sine is 1 gives
            // (0, 1, 0) for every longitude.
            return new Vector3(x1 * y1, x2, x1 * y2);
        }

        [Metadata("flt.library.base.trigonometry.latlongvector", "LatLong", "3d", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Vector3 latlongVec(Vector2 latLong)
        {
            float x_rad = latLong.X * MathUtils.Deg2Rad;
            float y_rad = latLong.Y * MathUtils.Deg2Rad;

            float x1 = (float)Math.Cos(x_rad);
            float y1 = (float)Math.Cos(y_rad);
            float x2 = (float)Math.Sin(x_rad);
            float y2 = (float)Math.Sin(y_rad);

            // Same formula as latlong, reading latitude from X and longitude from Y.
            return new Vector3(x1 * y1, x2, x1 * y2);
        }
    }
}
