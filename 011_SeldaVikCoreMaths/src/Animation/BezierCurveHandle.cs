/*
 * Pairs a time with a value to place one handle of a curve key.
 */
namespace SeldaVik.Core.Maths.Animation
{
    public struct BezierCurveHandle
    {
        public float Time;
        public float Value;
    }
}
