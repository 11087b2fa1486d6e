/*
 * Blends two quaternion keys by spherical interpolation. The blend fraction comes from
 * KeyframeEasing.Amount, using the time and both keys. Unlike the vector interpolators, it reads
 * each key's raw Value.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using SharpDX;

    public class QuaternionInterpolator : IValueInterpolator<Quaternion>
    {
        public Quaternion Default => default(Quaternion);

        public Quaternion Interpolate(float time, Keyframe<Quaternion> left, Keyframe<Quaternion> right)
        {
            return Quaternion.Slerp(left.Value, right.Value, KeyframeEasing.Amount(time, left, right));
        }
    }
}
