/*
 * Interpolates between two keyframes at a time; TValue has no struct constraint here.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    public interface IValueInterpolator<TValue>
    {
        TValue Default { get; }

        TValue Interpolate(float time, Keyframe<TValue> left, Keyframe<TValue> right);
    }
}
