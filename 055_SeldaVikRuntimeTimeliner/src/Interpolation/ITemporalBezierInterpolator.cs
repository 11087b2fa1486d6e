/*
 * Same shape as the Bezier interpolator, but takes temporal Bezier keyframes of struct values.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    public interface ITemporalBezierInterpolator<TValue> where TValue : struct
    {
        TValue Default { get; }

        TValue Interpolate(float time, TemporalBezierKeyframe<TValue> left, TemporalBezierKeyframe<TValue> right);
    }
}
