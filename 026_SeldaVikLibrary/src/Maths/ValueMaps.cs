using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Maps values
    /// </summary>
    [FunctionLibrary("ValueMap")]
    public static class ValueMaps
    {
        /// <summary>
        /// Maps value to output space linearly
        /// </summary>
        /// <param name="input"> Input</param>
        /// <param name="inputMinimum"> Input minimum</param>
        /// <param name="inputMaximum"> Input maximum</param>
        /// <param name="outputMinimum"> Output using input space</param>
        /// <param name="outputMaximum"> Output using input space</param>
        [MetadataAttribute("flt.library.base.valuemap.maplinear", "Map", "Value", SubCategory ="Linear", Author = "Seldavik", Help = "Maps values from one range to anothe, continues to interpolate if required")]
        [ReduceAttribute("flt.library.base.valuemap.maplinear.reduce", MainParameterOrder.Head)]
        [SelfDelegateAttribute("flt.library.base.valuemap.maplinear.selfdelegate")]
        [ClosedDelegateAttribute("flt.library.base.valuemap.maplinear.closeddelegate")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float MapLinear(float input, float inputMinimum = 0.0f, float inputMaximum = 1.0f, float outputMinimum = 0.0f, float outputMaximum = 1.0f)
        {
            // The input range is mapped onto the output range with the same relative position. For
            // example, 0.25 in 0..1 maps to 15 in 10..30. Equal input minimum and maximum leave no
            // span to divide by, so that case is left to ValueMap.MapFloat.
            return ValueMap.MapFloat(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum);
        }

        /// <summary>
        /// Maps value to output space linearly, clamping to borders if input over borders
        /// </summary>
        /// <param name="input"> Input</param>
        /// <param name="inputMinimum"> Input minimum</param>
        /// <param name="inputMaximum"> Input maximum</param>
        /// <param name="outputMinimum"> Output using input space</param>
        /// <param name="outputMaximum"> Output using input space</param>
        [MetadataAttribute("flt.library.base.valuemap.mapclamp", "Map", "Value", SubCategory = "Clamp", Author = "Seldavik", Help = "Maps values from one range to anothe, clamping result if over bounds")]
        [ReduceAttribute("flt.library.base.valuemap.mapclamp.reduce", MainParameterOrder.Head)]
        [SelfDelegateAttribute("flt.library.base.valuemap.mapclamp.selfdelegate")]
        [ClosedDelegateAttribute("flt.library.base.valuemap.mapclamp.closeddelegate")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float MapClamp(float input, float inputMinimum = 0.0f, float inputMaximum = 1.0f, float outputMinimum = 0.0f, float outputMaximum = 1.0f)
        {
            // This has the same signature and defaults as MapLinear and differs only in the
            // ValueMap routine it calls. Keep the parameter order in step with the other Map
            // nodes, because the reduce and delegate variants are registered per node.
            return ValueMap.MapClamp(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum);
        }

        /// <summary>
        /// Maps value to output space linearly, wrapping to borders if input over borders
        /// </summary>
        /// <param name="input"> Input</param>
        /// <param name="inputMinimum"> Input minimum</param>
        /// <param name="inputMaximum"> Input maximum</param>
        /// <param name="outputMinimum"> Output using input space</param>
        /// <param name="outputMaximum"> Output using input space</param>
        [MetadataAttribute("flt.library.base.valuemap.mapwrap", "Map", "Value", SubCategory = "Wrap", Author = "Seldavik", Help = "Maps values from one range to another, wrapping results like sampler")]
        [ReduceAttribute("flt.library.base.valuemap.mapwrap.reduce", MainParameterOrder.Head)]
        [SelfDelegateAttribute("flt.library.base.valuemap.mapwrap.selfdelegate")]
        [ClosedDelegateAttribute("flt.library.base.valuemap.mapwrap.closeddelegate")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float MapWrap(float input, float inputMinimum = 0.0f, float inputMaximum = 1.0f, float outputMinimum = 0.0f, float outputMaximum = 1.0f)
        {
            // Wrapping follows the sampler-style behaviour named in the help text. The ValueMap
            // routine decides how out-of-range input is folded back into the output range.
            return ValueMap.MapWrap(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum);
        }

        /// <summary>
        /// Maps value to output space linearly, mirroring to borders if input over borders
        /// </summary>
        /// <param name="input"> Input</param>
        /// <param name="inputMinimum"> Input minimum</param>
        /// <param name="inputMaximum"> Input maximum</param>
        /// <param name="outputMinimum"> Output using input space</param>
        /// <param name="outputMaximum"> Output using input space</param>
        [MetadataAttribute("flt.library.base.valuemap.mapmirror", "Map", "Value", SubCategory = "Mirror", Author = "Seldavik", Help = "Maps values from one range to another, wrapping results in mirror fashion like sampler")]
        [ReduceAttribute("flt.library.base.valuemap.mapmirror.reduce", MainParameterOrder.Head)]
        [SelfDelegateAttribute("flt.library.base.valuemap.mapmirror.selfdelegate")]
        [ClosedDelegateAttribute("flt.library.base.valuemap.mapmirror.closeddelegate")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float MapMirror(float input, float inputMinimum = 0.0f, float inputMaximum = 1.0f, float outputMinimum = 0.0f, float outputMaximum = 1.0f)
        {
            // Mirroring is decided entirely by ValueMap.MapMirror. This method only forwards its
            // five arguments in order.
            return ValueMap.MapMirror(input, inputMinimum, inputMaximum, outputMinimum, outputMaximum);
        }

        /// <summary>
        /// Saturates values to 0-1 space
        /// </summary>
        /// <param name="input"> Input</param>
        [MetadataAttribute("flt.library.base.valuemap.saturate", "Saturate", "Value", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float Saturate(float input)
        {
            // MathUtil.Clamp bounds the value to 0..1. For example, -0.2 gives 0, 1.5 gives 1, and
            // 0.4 passes through unchanged.
            return MathUtil.Clamp(input, 0.0f, 1.0f);
        }

        /// <summary>
        /// Clamps input to given min and max
        /// </summary>
        /// <param name="input"> Input</param>
        [MetadataAttribute("flt.library.base.clamp.saturate", "Saturate", "Value", Author = "Seldavik")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float Clamp(float input, float min, float max)
        {
            // There are no defaults for min and max here, unlike Saturate. The caller must supply
            // a min that is not greater than max for the result to fall in the expected range.
            return MathUtil.Clamp(input, min, max);
        }

        /// <summary>
        /// Maps screen space position to viewport space, retaining depth as value.
        /// </summary>
        /// <param name="position">Position in screen space.</param>
        /// <param name="viewport">Viewport to map position to.</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.base.valuemap.screentoviewport", "ScreentoViewport", "Value",SubCategory = "", Author = "Seldavik", Help = "Maps screen space value to viewport value")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static Vector2 MapScreenToViewport(Vector2 position, RectangleF viewport)
        {
            // The position and viewport are value parameters, so passing them by ref only hands
            // ValueMap the method's own copies. Any change made through the ref stays local and
            // never reaches the caller.
            return ValueMap.ScreenToViewport(ref position, ref viewport);
        }

        /// <summary>
        /// Maps direction in relation to viewport and viewing matrix. Useful for scaling things depending on distance.
        /// </summary>
        /// <param name="direction">Direction or position vector space.</param>
        /// <param name="viewProjection">ViewProjection matrix used to determine distance of the direction from eye.</param>
        /// <param name="viewport">Viewport to be used for scaling.</param>
        /// <param name="pixelSize">PixelSize to scale vector by. If viewport dimensions has a size of 100x100 and direction is normalized value of 1 then scale of 1 = 100.</param>
        /// <returns></returns>
        [MetadataAttribute("flt.library.base.valuemap.viewportscale", "ViewportScale", "Value",SubCategory = "", Author = "Seldavik", Help = "Rescales a vector to a viewport scale")]
        [SlicewiseAttribute(false)]
        [OperatorAttribute(false)]
        public static float ViewportScale(Vector3 direction, Matrix viewProjection, RectangleF viewport, float pixelSize = 100.0f)
        {
            // The view-projection matrix decides how far the direction is from the eye, and
            // pixelSize then scales the result. For example, with a 100x100 viewport, a unit
            // direction and a pixelSize of 1, the scale comes out as 100. The ref arguments are
            // local copies, as in MapScreenToViewport.
            return ValueMap.ScaleToViewport(ref direction, ref viewProjection, ref viewport, pixelSize);
        }
    }
}
