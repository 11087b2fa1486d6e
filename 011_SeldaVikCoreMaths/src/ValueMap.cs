using System;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Maps a value from an input range onto an output range, with different handling of input
    /// outside the range.
    /// </summary>
    public static class ValueMap
    {
        /// <summary>
        /// Linear map that keeps going past the borders; 0.25 in 0..1 maps to 15 in 10..30.
        /// </summary>
        public static float MapFloat(float input, float inputMinimum, float inputMaximum, float outputMinimum, float outputMaximum)
        {
            float t = (input - inputMinimum) / (inputMaximum - inputMinimum);
            return outputMinimum + t * (outputMaximum - outputMinimum);
        }

        /// <summary>
        /// Linear map whose relative position is clamped to 0..1, so the result stays in the output
        /// range.
        /// </summary>
        public static float MapClamp(float input, float inputMinimum, float inputMaximum, float outputMinimum, float outputMaximum)
        {
            float t = (input - inputMinimum) / (inputMaximum - inputMinimum);
            t = Math.Min(Math.Max(t, 0f), 1f);
            return outputMinimum + t * (outputMaximum - outputMinimum);
        }

        /// <summary>
        /// Linear map whose relative position wraps around, like a repeating texture sampler.
        /// </summary>
        public static float MapWrap(float input, float inputMinimum, float inputMaximum, float outputMinimum, float outputMaximum)
        {
            float t = (input - inputMinimum) / (inputMaximum - inputMinimum);
            t = t - (float)Math.Floor(t);
            return outputMinimum + t * (outputMaximum - outputMinimum);
        }

        /// <summary>
        /// Linear map whose relative position folds back at each border, going 0..1..0 and so on.
        /// </summary>
        public static float MapMirror(float input, float inputMinimum, float inputMaximum, float outputMinimum, float outputMaximum)
        {
            float t = (input - inputMinimum) / (inputMaximum - inputMinimum);
            t = t - 2f * (float)Math.Floor(t * 0.5f);
            if (t > 1f)
                t = 2f - t;
            return outputMinimum + t * (outputMaximum - outputMinimum);
        }
    }
}
