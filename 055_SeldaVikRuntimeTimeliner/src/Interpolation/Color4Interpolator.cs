/*
 * Blends two Color4 keys component by component with Color4.Lerp, using each key's AbsoluteValue
 * and the eased amount from KeyframeEasing.Amount.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class Color4Interpolator : IValueInterpolator<Color4>
    {
        public Color4 Default => default(Color4);

        public Color4 Interpolate(float time, Keyframe<Color4> left, Keyframe<Color4> right)
        {
            return Color4.Lerp(left.AbsoluteValue(), right.AbsoluteValue(), KeyframeEasing.Amount(time, left, right));
        }
    }
}
