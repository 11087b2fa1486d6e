namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class StringInterpolator : IValueInterpolator<string>
    {
        public string Default => default(string);

        public string Interpolate(float time, Keyframe<string> left, Keyframe<string> right)
        {
            // A string cannot blend, so the left key holds until the right one is reached.
            return time < right.Time ? left.Value : right.Value;
        }
    }
}
