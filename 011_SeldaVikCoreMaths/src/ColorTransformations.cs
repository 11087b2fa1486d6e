/*
 * Builds SharpDX colour matrices: RGBLevels remaps each channel into a chosen range, and
 * Saturation blends each channel toward a luminance weighted by the three constants below.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    public static class ColorTransformations
    {
        private const float RedWeight = 0.3086f;
        private const float GreenWeight = 0.6094f;
        private const float BlueWeight = 0.0820f;

        public static Matrix RGBLevels(
            float minimumRed, float maximumRed,
            float minimumGreen, float maximumGreen,
            float minimumBlue, float maximumBlue)
        {
            float r = maximumRed - minimumRed;
            float g = maximumGreen - minimumGreen;
            float b = maximumBlue - minimumBlue;
            // With a row vector whose fourth component is 1, each output is input * (max - min) +
            // min; for example, min 0.2 and max 0.8 send 0 to 0.2 and 1 to 0.8.
            return new Matrix(r, 0f, 0f, 0f,
                              0f, g, 0f, 0f,
                              0f, 0f, b, 0f,
                              minimumRed, minimumGreen, minimumBlue, 1f);
        }

        /// <param name="saturation">0.0f greyscale and 1.0f full color</param>
        public static Matrix Saturation(float saturation)
        {
            // Each channel is blended between its original value and the weighted luminance

            float Lr = (1 - saturation) * RedWeight;
            float Lg = (1 - saturation) * GreenWeight;
            float Lb = (1 - saturation) * BlueWeight;

            // Output red is R*(Lr+s) + G*Lg + B*Lb, so s = 0 gives every channel the same
            // luminance and s = 1 gives the identity.
            return new Matrix(Lr + saturation, Lr,              Lr,              0f,
                              Lg,              Lg + saturation, Lg,              0f,
                              Lb,              Lb,              Lb + saturation, 0f,
                              0f,              0f,              0f,              1f);
        }
    }
}
