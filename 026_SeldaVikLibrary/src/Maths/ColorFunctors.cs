/*
 * Exposes Color4 operations as stateless functions: blending two colors, joining and splitting
 * RGB, HSL and HSV components, and editing alpha, brightness, contrast and saturation. Colors are
 * taken by value, so each method returns a new Color4 and leaves the caller's colors unchanged.
 * The HSL and HSV methods pass only the three color channels to ColorSpaces and carry alpha around
 * that conversion. The blend and adjust methods forward to SharpDX's Color4 helpers.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("ColorNodes")]
    public static class ColorFunctors
    {
        #region Mix
        [Metadata("flt.library.maths.color.lerp","Lerp","Color",Author ="Seldavik", Help = "Interpolates between two colors")]
        [SelfDelegate("flt.library.maths.color.lerp.selfdelegate")]
        [Reduce("flt.library.maths.color.lerp.reduce", MainParameterOrder.Head)]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 Lerp(Color4 start, Color4 end, float amount)
        {
            // Linear blend per channel, alpha included: amount 0 returns start and 1 returns end.
            // Blending red (1,0,0,1) to blue (0,0,1,1) with amount 0.25 gives (0.75,0,0.25,1).
            return Color4.Lerp(start, end, amount);
        }

        [Metadata("flt.library.maths.color.smoothstep", "SmoothStep", "Color", Author = "Seldavik", Help = "Smooth step between two colors")]
        [SelfDelegate("flt.library.maths.color.smoothstep.selfdelegate")]
        [Reduce("flt.library.maths.color.smoothstep.reduce", MainParameterOrder.Head)]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 SmoothStep(Color4 start, Color4 end, float amount)
        {
            // SharpDX clamps amount to 0..1 and eases it as amount²·(3−2·amount) before blending.
            // So 0.25 becomes 0.15625, and the color changes slowly near both ends while 0.5 still
            // lands on the midpoint.
            return Color4.SmoothStep(start, end, amount);
        }
        #endregion


        #region Join-Split
        [Metadata("flt.library.maths.color.hsljoin","HSL","Color", SubCategory="Join",Author ="Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 HSLJoin(float hue, float saturation, [Default(1.0f)] float luminance, [Default(1.0f)]float alpha)
        {
            return ColorSpaces.HSLToRGB(hue, saturation, luminance, alpha);
        }
        [Metadata("flt.library.maths.color.hslsplit", "HSL", "Color", SubCategory = "Split", Author = "Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static void HSLSSplit(Color4 input, out float hue, out float saturation, out float luminance, out float alpha)
        {
            // Alpha is copied straight across because the conversion below only reads and writes
            // the three color channels.
            alpha = input.Alpha;
            ColorSpaces.RGBToHSL(input.Red, input.Green, input.Blue, out hue, out saturation, out luminance);
        }

        [Metadata("flt.library.maths.color.hsvjoin", "HSV", "Color", SubCategory = "Join", Author = "Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 HSVJoin(float hue, float saturation, [Default(1.0f)] float brightness, [Default(1.0f)]float alpha)
        {
            return ColorSpaces.HSVToRGB(hue, saturation, brightness, alpha);
        }
        [Metadata("flt.library.maths.color.hsvsplit", "HSV", "Color", SubCategory = "Split", Author = "Seldavik", Help = "Joins HSL components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static void HSVSSplit(Color4 input, out float hue, out float saturation, out float brightness, out float alpha)
        {
            // As in the HSL split, alpha passes through untouched and only red, green and blue
            // feed the HSV conversion.
            alpha = input.Alpha;
            ColorSpaces.RGBToHSV(input.Red, input.Green, input.Blue, out hue, out saturation, out brightness);
        }

        [Metadata("flt.library.maths.color.rgbjoin","RGB","Color", SubCategory="Join",Author ="Seldavik", Help = "Joins RGBA components to build a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 RGBJoin(float red = 1.0f, float green = 1.0f, float blue = 1.0f, float alpha = 1.0f)
        {
            // C# optional arguments let a caller omit trailing channels; with none given the
            // result is opaque white (1,1,1,1).
            return new Color4(red, green, blue, alpha);
        }
        [Metadata("flt.library.maths.color.rgbsplit", "RGB", "Color", SubCategory = "Split", Author = "Seldavik", Help = "Splits RGBA components of a color")]
        [Slicewise(false)]
        [Operator(false)]
        public static void RGBSplit([Default(new[] {1.0f,1.0f,1.0f,1.0f})]Color4 input, out float red, out float green, out float blue, out float alpha)
        {
            red = input.Red;
            green = input.Green;
            blue = input.Blue;
            alpha = input.Alpha;
        }
        #endregion


        #region Operations
        [Metadata("flt.library.maths.color.setalpha", "SetAlpha", "Color", Author = "Seldavik", Help = "S")]
        [Slicewise(false)]
        [Operator(false)]
        [SelfDelegate("flt.library.maths.color.setalpha.selfdelegate")]
        [Reduce("flt.library.maths.color.setalpha.reduce",MainParameterOrder.Head)]
        public static Color4 SetAlpha(Color4 input, float alpha)
        {
            // Color4 is a struct, so this edits the local copy; the caller's color keeps its own
            // alpha and the changed copy is returned.
            input.Alpha = alpha;
            return input;
        }


        [Metadata("flt.library.maths.color.scalealpha", "ScaleAlpha", "Color", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 ScaleAlpha(Color4 input, float alpha)
        {
            // Multiplies rather than replaces: alpha 0.8 scaled by 0.5 gives 0.4, and scale 1
            // leaves it as is.
            input.Alpha *= alpha;
            return input;
        }

        [Metadata("flt.library.maths.color.scalebrightness", "ScaleBrightness", "Color",Author ="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 ScaleBrightness(Color4 input, float scale)
        {
            // Only red, green and blue are scaled and nothing is clamped, so (0.8,0.5,0.2) with
            // scale 2 becomes (1.6,1.0,0.4) with alpha kept. Scale 0 gives black at the same
            // alpha.
            return new Color4(input.Red * scale, input.Green * scale, input.Blue * scale, input.Alpha);
        }

        [Metadata("flt.library.maths.color.adjustcontrast", "AdjustContrast", "Color", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 AdjustContrast(Color4 input, float constrast)
        {
            // SharpDX moves each color channel around mid-grey as 0.5 + contrast·(c − 0.5).
            // Contrast 1 keeps the color, 0 gives grey 0.5, and 2 turns a channel of 0.75 into
            // 1.0.
            return Color4.AdjustContrast(input, constrast);
        }
        [Metadata("flt.library.maths.color.adjustsaturation", "AdjustSaturation", "Color", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Color4 AdjustSaturation(Color4 input, float saturation)
        {
            // Blends each channel between its grey level and its own value by the saturation
            // factor, so 1 keeps the color and 0 leaves grey.
            return Color4.AdjustSaturation(input, saturation);
        }
        #endregion
    }
}
