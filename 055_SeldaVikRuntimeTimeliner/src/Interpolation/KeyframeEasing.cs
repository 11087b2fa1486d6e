/*
 * Amount turns a time between two keys into a fraction of their span, and Ease reshapes that
 * fraction; the interpolators then lerp with the result. Ease answers a few interpolations
 * directly. It sends the rest through EaseIn, used as is, mirrored into an ease out, or split into
 * two halves, as the left key's EaseMode asks.
 */
namespace SeldaVik.Runtime.Timeliner.Interpolation
{
    using System;

    /// <summary>
    /// Turns the linear position t (0 to 1) between two keys into the eased position that the left
    /// key's Interpolation and EaseMode ask for.
    /// </summary>
    public static class KeyframeEasing
    {
        public static float Ease(Keyframe left, float t)
        {
            switch (left.Interpolation)
            {
                case KeyframeInterpolation.Point:
                case KeyframeInterpolation.PreviousValue:
                    // An amount of 0 keeps the left key's value across the whole span.
                    return 0;
                case KeyframeInterpolation.SmoothStep:
                    // Example: t = 0.25 gives 0.0625 * 2.5 = 0.15625; both step curves give 0.5 at
                    // t = 0.5.
                    return t * t * (3 - 2 * t);
                case KeyframeInterpolation.SmootherStep:
                    return t * t * t * (t * (t * 6 - 15) + 10);
                case KeyframeInterpolation.Linear:
                    return t;
            }

            Func<float, float> easeIn = x => EaseIn(left.Interpolation, x);
            // Mirrors the ease-in curve: for Quadratic, easeOut(0.5) = 1 - 0.25 = 0.75.
            Func<float, float> easeOut = x => 1 - EaseIn(left.Interpolation, 1 - x);
            switch (left.EaseMode)
            {
                case KeyFrameEaseMode.Out:
                    return easeOut(t);
                case KeyFrameEaseMode.InOut:
                    // Each half runs its curve over 0 to 1, squeezed into half the range.
                    // Quadratic gives 0.125 at t = 0.25 and 0.875 at t = 0.75.
                    return t < 0.5f ? 0.5f * easeIn(2 * t) : 0.5f + 0.5f * easeOut(2 * t - 1);
                case KeyFrameEaseMode.OutIn:
                    return t < 0.5f ? 0.5f * easeOut(2 * t) : 0.5f + 0.5f * easeIn(2 * t - 1);
                default:
                    // Any other ease mode eases in.
                    return easeIn(t);
            }
        }

        private static float EaseIn(KeyframeInterpolation interpolation, float t)
        {
            switch (interpolation)
            {
                case KeyframeInterpolation.Quadratic:
                    return t * t;
                case KeyframeInterpolation.Cubic:
                    return t * t * t;
                case KeyframeInterpolation.Quartic:
                    return t * t * t * t;
                case KeyframeInterpolation.Quintic:
                    return t * t * t * t * t;
                case KeyframeInterpolation.Sinusoidal:
                    return 1 - (float)Math.Cos(t * Math.PI / 2);
                case KeyframeInterpolation.Exponential:
                    // The formula gives 2^-10 at t = 0, so zero is handled separately to start
                    // exactly at 0.
                    return t == 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case KeyframeInterpolation.Circular:
                    return 1 - (float)Math.Sqrt(1 - t * t);
                case KeyframeInterpolation.Elastic:
                    return -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075) * 2 * Math.PI / 0.3));
                case KeyframeInterpolation.Back:
                    return t * t * (2.70158f * t - 1.70158f);
                case KeyframeInterpolation.Bounce:
                    return 1 - BounceOut(1 - t);
                default:
                    // Interpolations not listed here fall back to linear.
                    return t;
            }
        }

        private static float BounceOut(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        /// <summary>
        /// Eased position of time between the two keys.
        /// </summary>
        public static float Amount(float time, Keyframe left, Keyframe right)
        {
            var span = right.Time - left.Time;
            // A span that is zero or negative gives t = 0 instead of a division by it. t is not
            // clamped, so a time outside the two keys gives t below 0 or above 1.
            var t = span > 0 ? (time - left.Time) / span : 0;
            return Ease(left, t);
        }
    }
}
