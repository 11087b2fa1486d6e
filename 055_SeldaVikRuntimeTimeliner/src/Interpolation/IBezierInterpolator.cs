/*
 * Declares interpolation of struct values at a time between two Bezier keyframes, with a default
 * value.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    public interface IBezierInterpolator<TValue> where TValue : struct
    {
        TValue Default { get; }

        TValue Interpolate(float time, BezierKeyframe<TValue> left, BezierKeyframe<TValue> right);
    }
}
