/*
 * Blends two Vector3 keys linearly between their AbsoluteValue() results. The fraction comes from
 * KeyframeEasing.Amount, using the time and both keys.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class Vector3Interpolator : IValueInterpolator<Vector3>
    {
        public Vector3 Default => default(Vector3);

        public Vector3 Interpolate(float time, Keyframe<Vector3> left, Keyframe<Vector3> right)
        {
            return Vector3.Lerp(left.AbsoluteValue(), right.AbsoluteValue(), KeyframeEasing.Amount(time, left, right));
        }
    }
}
