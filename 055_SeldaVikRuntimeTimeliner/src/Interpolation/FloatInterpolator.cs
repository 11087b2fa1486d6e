/*
 * Blends two float keys with MathUtil.Lerp between their AbsoluteValue results, weighted by the
 * eased amount from KeyframeEasing.Amount.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class FloatInterpolator : IValueInterpolator<float>
    {
        public float Default => default(float);

        public float Interpolate(float time, Keyframe<float> left, Keyframe<float> right)
        {
            return MathUtil.Lerp(left.AbsoluteValue(), right.AbsoluteValue(), KeyframeEasing.Amount(time, left, right));
        }
    }
}
