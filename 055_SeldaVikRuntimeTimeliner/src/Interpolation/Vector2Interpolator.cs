/*
 * Blends two Vector2 keys linearly between their AbsoluteValue() results. The fraction comes from
 * KeyframeEasing.Amount, using the time and both keys.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class Vector2Interpolator : IValueInterpolator<Vector2>
    {
        public Vector2 Default => default(Vector2);

        public Vector2 Interpolate(float time, Keyframe<Vector2> left, Keyframe<Vector2> right)
        {
            return Vector2.Lerp(left.AbsoluteValue(), right.AbsoluteValue(), KeyframeEasing.Amount(time, left, right));
        }
    }
}
