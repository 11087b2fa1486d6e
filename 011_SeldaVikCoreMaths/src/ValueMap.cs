using System;
using SharpDX;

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

        /// <summary>
        /// Bilinear blend of four corners: amount.X runs left to right, amount.Y top to bottom.
        /// </summary>
        public static Vector2 BiLerp(Vector2 topLeft, Vector2 topRight, Vector2 bottomLeft, Vector2 bottomRight, Vector2 amount)
        {
            return MathUtils.BilinearInterpolation(topLeft, topRight, bottomLeft, bottomRight, amount.X, amount.Y);
        }

        /// <summary>
        /// Pixel position (y down) to the viewport's -1..1 range (y up): the viewport's top left
        /// gives (-1, 1), its bottom right (1, -1).
        /// </summary>
        public static Vector2 ScreenToViewport(ref Vector2 position, ref RectangleF viewport)
        {
            return new Vector2(
                (position.X - viewport.X) / viewport.Width * 2f - 1f,
                1f - (position.Y - viewport.Y) / viewport.Height * 2f);
        }

        /// <summary>
        /// pixelSize times the viewport height, divided by the depth (w) of direction after
        /// viewProjection: a 100x100 viewport, w 1 and pixelSize 1 give 100.
        /// </summary>
        public static float ScaleToViewport(ref Vector3 direction, ref Matrix viewProjection, ref RectangleF viewport, float pixelSize)
        {
            Vector4 projected = Vector3.Transform(direction, viewProjection);
            return pixelSize * viewport.Height / projected.W;
        }
    }
}
