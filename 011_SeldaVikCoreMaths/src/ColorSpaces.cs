using System;
using System.Globalization;
using System.Linq;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Methods for manipulating color data.
    /// </summary>
    public static class ColorSpaces
    {
        /// <summary>
        /// Converts a color from RGB to HSV.
        /// </summary>
        /// <param name="red">Red component of color.</param>
        /// <param name="green">Green component of color.</param>
        /// <param name="blue">Blue component of color.</param>
        /// <param name="hue">Hue component of color.</param>
        /// <param name="saturation">Saturation component of color.</param>
        /// <param name="value">Value component of color.</param>
        /// <returns>Boolean indicating success.</returns>
        public static bool RGBToHSV(float red, float green, float blue, out float hue, out float saturation, out float value)
        {
            float minRGB = Math.Min(red, Math.Min(green, blue));
            value = Math.Max(red, Math.Max(green, blue));

            float delta = value - minRGB;
            // Grey or black input gives hue and saturation 0 and returns false, while value is
            // still set.
            if (delta == 0 || value == 0)
            {
                saturation = 0;
                hue = 0;
                return false;
            }

            saturation = (delta) / value;

            if (red == value)
            {
                // Hue is in 0..1 rather than degrees, so each sector spans 1/6.
                hue = (green - blue) / (6 * delta);
            } //between yellow & magenta
            else if (green == value)
            {
                hue = (2 + (blue - red) / delta) / 6;
            } //between cyan & yellow
            else
            {
                hue = (4 + (red - green) / delta) / 6;
            } //between magenta & cyan

            // The red sector yields -1/6..0 when blue exceeds green; adding 1 wraps it into 0..1.
            if (hue < 0)
            {
                hue += 1;
            }

            return true;
        }

        /// <summary>
        /// Converts a color from RGB to HSL.
        /// </summary>
        /// <param name="red">Red component of color.</param>
        /// <param name="green">Green component of color.</param>
        /// <param name="blue">Blue component of color.</param>
        /// <param name="hue">Hue component of color.</param>
        /// <param name="saturation">Saturation component of color.</param>
        /// <param name="luminance">Lightness component of color.</param>
        /// <returns>Boolean indicating success.</returns>
        public static bool RGBToHSL(float red, float green, float blue, out float hue, out float saturation, out float luminance)
        {
            hue = 0f;
            saturation = 0f;
            luminance = 0f;

            float fmax = Math.Max(red, green);
            fmax = Math.Max(fmax, blue);

            float fmin = Math.Min(red, green);
            fmin = Math.Min(fmin, blue);

            luminance = (fmin + fmax) / 2.0f;

            // Black or negative lightness returns false with hue and saturation left at 0.
            if (luminance <= 0)
            {
                return false;
            }

            float chroma = fmax - fmin;

            saturation = chroma;

            if (saturation > 0)
            {
                // The HSL saturation divisor depends on which half of the lightness range the
                // colour is in, e.g. max 0.8 and min 0.2 give L 0.5 and S 0.6.
                saturation /= luminance <= 0.5f ? (fmax + fmin) : (2 - fmax - fmin);
            }
            else
            {
                // Grey gives zero chroma; returning here also keeps the divisions below from
                // dividing by zero.
                return false;
            }

            float rc = (fmax - red) / chroma;
            float gc = (fmax - green) / chroma;
            float bc = (fmax - blue) / chroma;

            if (red == fmax)
            {
                hue = green == fmin ? 5.0f + bc : 1.0f - gc;
            }
            else if (green == fmax)
            {
                hue = blue == fmin ? 1.0f + rc : 3.0f - bc;
            }
            else
            {
                hue = red == fmin ? 3 + gc : 5.0f - rc;
            }
            // Sector values 0..6 become 0..1, and exactly 1 wraps to 0.
            hue /= 6f;
            hue = (hue >= 1 ? hue - 1 : hue);

            return true;
        }

        /// <summary>
        /// Converts a color from HSV to RGB.
        /// </summary>
        /// <param name="hue">Hue component of color.</param>
        /// <param name="saturation">Saturation component of color.</param>
        /// <param name="value">Value component of color.</param>
        /// <param name="red">Red component of color.</param>
        /// <param name="green">Green component of color.</param>
        /// <param name="blue">Blue component of color.</param>
        public static void HSVToRGB(float hue, float saturation, float value, out float red, out float green, out float blue)
        {
            red = green = blue = value;

            if (saturation != 0)
            {
                // Keeps only the fractional part, so 1.25 acts as 0.25; a negative hue stays
                // negative, falls to the default case and leaves grey.
                hue -= (float)Math.Truncate(hue);

                float p = value * (1 - saturation);
                hue *= 6;
                int i = (int)Math.Truncate(hue);
                float f = hue - i;
                // q is value*saturation*f; t rises and u falls across the sector.
                float q = value * saturation * f;
                float t = p + q;
                float u = value - q;
                switch (i)
                {
                    default: break;
                    case 0: red = value; green = t; blue = p; break;
                    case 1: red = u; green = value; blue = p; break;
                    case 2: red = p; green = value; blue = t; break;
                    case 3: red = p; green = u; blue = value; break;
                    case 4: red = t; green = p; blue = value; break;
                    case 5: red = value; green = p; blue = u; break;
                }
            }
        }

        /// <summary>
        /// Converts a color from HSL to RGB.
        /// </summary>
        /// <param name="hue">Hue component of color.</param>
        /// <param name="saturation">Saturation component of color.</param>
        /// <param name="luminance">Lightness component of color.</param>
        /// <param name="red">Red component of color.</param>
        /// <param name="green">Green component of color.</param>
        /// <param name="blue">Blue component of color.</param>
        public static void HSLToRGB(float hue, float saturation, float luminance, out float red, out float green, out float blue)
        {
            // Wraps the hue into 0..1, so a hue of 1 selects sector 0 instead of the default case.
            hue = ValueMap.MapWrap(hue, 0, 1, 0, 1);
            red = luminance;
            green = luminance;
            blue = luminance;

            // d is the largest channel; e below is the smallest, 2L - d.
            var d = luminance <= 0.5f ? luminance * (1 + saturation) : (luminance + saturation - luminance * saturation);

            if (d > 0)
            {
                var e = luminance + luminance - d;

                // At this point d*f equals d - e, so o moves linearly from e to d across the
                // sector.
                var f = (d - e) / d;

                hue *= 6f;

                int h = (int)hue;

                var m = hue - h;

                var o = d * f * m;

                var g = e + o;

                var k = d - o;

                switch (h)
                {
                    default: break;
                    case 0: red = d; green = g; blue = e; break;
                    case 1: red = k; green = d; blue = e; break;
                    case 2: red = e; green = d; blue = g; break;
                    case 3: red = e; green = k; blue = d; break;
                    case 4: red = g; green = e; blue = d; break;
                    case 5: red = d; green = e; blue = k; break;
                }

            }

        }

        public static Color4 HSLToRGB(float h, float s, float l, float a = 1f)
        {
            var c = new Color4() { Alpha = a };
            HSLToRGB(h, s, l, out c.Red, out c.Green, out c.Blue);
            return c;
        }
        public static Color4 HSVToRGB(float h, float s, float v, float a = 1f)
        {
            var c = new Color4() { Alpha = a };
            HSVToRGB(h, s, v, out c.Red, out c.Green, out c.Blue);
            return c;
        }

        public static Color4 RGBToHSV(Color4 c)
        {
            var c2 = new Color4() { Alpha = c.Alpha };
            // The hue, saturation and value results go into the Red, Green and Blue fields; the
            // success flag is discarded.
            RGBToHSV(c.Red, c.Green, c.Blue, out c2.Red, out c2.Green, out c2.Blue);
            return c2;
        }
        public static Color4 HSVToRGB(Color4 c)
        {
            var c2 = new Color4() { Alpha = c.Alpha };
            HSVToRGB(c.Red, c.Green, c.Blue, out c2.Red, out c2.Green, out c2.Blue);
            return c2;
        }

        /// <summary>
        /// Accepts RRGGBB or RRGGBBAA with any '#' characters removed. Lengths other than 6 are
        /// read as eight digits, so shorter codes throw and a null input fails; longer codes ignore
        /// any extra digits. Every failure gives black and false.
        /// </summary>
        public static bool TryParseHTMLCode(string code, out Color4 result)
        {
            try
            {
                code = code.Replace("#", "");

                if(code.Length == 6)
                    result = (Color4)new Color(
                        int.Parse(code.Substring(0, 2), NumberStyles.HexNumber),
                        int.Parse(code.Substring(2, 2), NumberStyles.HexNumber),
                        int.Parse(code.Substring(4, 2), NumberStyles.HexNumber),
                        255);
                else
                    result = (Color4)new Color(
                        int.Parse(code.Substring(0, 2), NumberStyles.HexNumber),
                        int.Parse(code.Substring(2, 2), NumberStyles.HexNumber),
                        int.Parse(code.Substring(4, 2), NumberStyles.HexNumber),
                        int.Parse(code.Substring(6, 2), NumberStyles.HexNumber));
                return true;
            }
            catch
            {
                result = Color4.Black; return false;
            }
           
        }
    }
}
