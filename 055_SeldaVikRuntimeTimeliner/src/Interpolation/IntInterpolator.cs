/*
 * Blends the stored Values of two int keys as floats by the eased amount, then rounds. Math.Round
 * defaults to banker's rounding, so 2.5 gives 2.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class IntInterpolator : IValueInterpolator<int>
    {
        public int Default => default(int);

        public int Interpolate(float time, Keyframe<int> left, Keyframe<int> right)
        {
            return (int)System.Math.Round(MathUtil.Lerp((float)left.Value, right.Value, KeyframeEasing.Amount(time, left, right)));
        }
    }
}
