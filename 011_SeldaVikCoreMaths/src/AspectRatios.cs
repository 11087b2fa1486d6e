/*
 * Computes per-axis scale factors and a centred target rectangle for fitting one aspect ratio into
 * another. GetScalingFactor dispatches on the fitting mode either to fixed factors or to Crop and
 * LetterBox. Crop and LetterBox each keep one axis at 1 and shrink the other by the ratio of the
 * shorter side to the longer. FitRectangle works in output pixels and centres the fitted
 * rectangle, leaving equal bands on the two open sides.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    public static class AspectRatios
    {
        public static Vector2 GetScalingFactor(Size2 size, AspectRatioFittingMode mode)
        {
            float width = size.Width;
            float height = size.Height;

            // Stretch keeps both axes at 1. A zero height or width makes the ratio branches below
            // divide by zero, giving infinity or NaN.
            if (mode == AspectRatioFittingMode.Stretch) return new Vector2(1);

            if (mode == AspectRatioFittingMode.WithinWidth)
            {
                return new Vector2(1, width / height);
            }

            if (mode == AspectRatioFittingMode.WithinHeight)
            {
                return new Vector2(height / width, 1);
            }

            // Any mode not matched by Stretch, WithinWidth, WithinHeight or LetterBox falls
            // through to Crop.
            if (mode == AspectRatioFittingMode.LetterBox)
            {
                return LetterBox(size);
            }
            else
            {
                return Crop(size);
            }
        }
        public static Vector2 Crop(Size2 size)
        {
            float width = size.Width;
            float height = size.Height;

            // Horizontal: Scale UV?X to [0.5 - h/2.0, 0.5 + h/2.0]
            // Vertical:   Scale UV?Y to [0.5 - v/2.0, 0.5 + v/2.0]

            if(width > height)
            {
                // Crop example: 1920x1080 gives (1, 0.5625), while a square reaches the else
                // branch and gives (1, 1).
                return new Vector2(1, height / width);
            }
            else
            {
                return new Vector2(width / height, 1);
            }

        }
        public static Vector2 LetterBox(Size2 size)
        {
            float width = size.Width;
            float height = size.Height;
            // Compared with Crop, LetterBox shrinks the other axis: 1920x1080 gives (0.5625, 1).
            if (width > height)
            {
                // Horizontal: Scale UV?X to [0.5 - h/2.0, 0.5 + h/2.0]
                return new Vector2(height / width, 1);
            }
            else
            {
                // Vertical:   Scale UV?Y to [0.5 - v/2.0, 0.5 + v/2.0]
                return new Vector2(1, width / height);
            }

        }

        public static RectangleF FitRectangle(Size2 inputSize, Size2 outputSize)
        {
            int ow = outputSize.Width;
            int oh = outputSize.Height;

            RectangleF rect = new RectangleF(0, 0, ow, oh);
            float outputAspect = (float)ow / (float)oh;
            float inputAspect = (float)inputSize.Width / (float)inputSize.Height;
            // Example: input 1920x1080 (aspect 1.778) into output 1000x1000 (aspect 1) gives a
            // height of 1000 / 1.778 = 562.5, and Y moves down by half of 437.5, to 218.75.
            if (inputAspect > outputAspect)
            {
                rect.Height = rect.Width / inputAspect;
                float letterboxHeight = oh - rect.Height;
                rect.Y += letterboxHeight * 0.5f;
            }
            else
            {
                // Dividing by 1/inputAspect is the same as multiplying by it, so width = height *
                // inputAspect. Equal aspects take this branch and return the full output
                // rectangle.
                rect.Width = rect.Height / ((float)1 / inputAspect);
                float letterboxWidth = ow - rect.Width;
                rect.X += letterboxWidth * 0.5f;
            }

            return rect;
        }


    }
}
