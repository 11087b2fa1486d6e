/*
 * Holds one curve key: its value, a left and a right handle, and a no-interpolation flag.
 */
namespace SeldaVik.Core.Maths.Animation
{
    public struct BezierCurveData
    {
        public float Value;

        public BezierCurveHandle LeftHandle;
        public BezierCurveHandle RightHandle;

        public bool NoInterpolation;
    }
}
