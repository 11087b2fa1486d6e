namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class BoolInterpolator : IValueInterpolator<bool>
    {
        public bool Default => default(bool);

        public bool Interpolate(float time, Keyframe<bool> left, Keyframe<bool> right)
        {
            // A bool cannot blend, so the left key holds until the right one is reached.
            return time < right.Time ? left.Value : right.Value;
        }
    }
}
