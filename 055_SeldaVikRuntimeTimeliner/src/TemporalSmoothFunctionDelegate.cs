/*
 * Takes current, left and right temporal keyframes and a scale, and returns nothing, unlike the
 * value-pair smoothing delegate.
 */
namespace SeldaVik.Runtime.Timeliner
{
    public delegate void TemporalSmoothFunctionDelegate<TValue>(TemporalBezierKeyframe<TValue> current, TemporalBezierKeyframe<TValue> left, TemporalBezierKeyframe<TValue> right, float scale) where TValue : struct;
}
