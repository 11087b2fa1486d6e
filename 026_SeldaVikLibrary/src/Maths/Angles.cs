/*
 * Angle constants and float conversions between radians, degrees and revolutions. The constants
 * are computed in double from System.Math.PI and narrowed once. The radian conversions call those
 * constants, so they stay consistent with PI, TwoPI and InvTwoPI.
 */
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Angles")]
    public static class Angles
    {
        [Metadata("flt.library.base.angles.pi", CommandSymbol = "PI", Category = "Value", Author = "Seldavik", Help = "PI")]
        [Operator]
        public static float PI()
        {
            return (float)System.Math.PI;
        }

        [Metadata("flt.library.base.angles.twopi", CommandSymbol = "TwoPI", Category = "Value", Author = "Seldavik", Help = "PI")]
        [Operator]
        public static float TwoPI()
        {
            return (float)(System.Math.PI * 2);
        }

        [Metadata("flt.library.base.angles.inversetwopi", CommandSymbol = "InvTwoPI", Category = "Value", Author = "Seldavik", Help = "PI")]
        [Operator]
        public static float InvTwoPI()
        {
            // Dividing in double before the single cast gives about 0.1591549 with one float
            // rounding, rather than rounding TwoPI first and dividing again.
            return (float)(1.0 / (System.Math.PI * 2));
        }

        [Metadata("flt.library.base.angles.radtorev", Name = "ToRevolutions", Category = "Radians", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float RadiansToRevolutions(float input)
        {
            // Multiplies by 1/(2*PI): PI radians gives 0.5 revolutions. Values are not wrapped, so
            // 4*PI gives 2.
            return input * InvTwoPI();
        }

        [Metadata("flt.library.base.angles.revtorad", Name = "ToRadians", Category = "Revolutions", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float RevolutionsToRadians(float input)
        {
            // 0.25 revolutions times 2*PI gives about 1.5707964 radians.
            return input * TwoPI();
        }

        [Metadata("flt.library.base.angles.degreestorev", Name = "ToRevolutions", Category = "Degrees", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float DegreesToRevolutions(float input)
        {
            // 90 degrees gives 0.25 revolutions, and 450 gives 1.25, since nothing wraps the
            // result into one turn.
            return input * (1f / 360f);
        }

        [Metadata("flt.library.base.angles.revtodegrees", Name = "ToDegrees", Category = "Revolutions", Author = "Seldavik")]
        [Operator, Slicewise(false)]
        public static float RevolutionsToDegrees(float input)
        {
            // 0.5 revolutions gives 180 degrees, again without wrapping.
            return (float)(input * 360);
        }


    }
}
