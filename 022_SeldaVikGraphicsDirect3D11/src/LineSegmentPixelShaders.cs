/*
 * Holds the four pixel shaders used to draw line segments and hands out one of them according to
 * the inputs a draw has. LineSegmentRenderer gets one instance from the device's shader collection
 * factory. In Draw it calls exactly one accessor: it picks a gradient shader when a texture read
 * view is set and a color-multiplying shader when the source enables per-segment color. Dispose
 * releases all four resources.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Line segment tube extruders", SchaderCollectionStorage.PreferShared)]
    public sealed class LineSegmentPixelShaders : IDisposable
    {
        const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(basePS + "/" + "SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_constant;

        [ShaderDescriptor(basePS + "/" + "SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_attribute_constant_multiply;

        [ShaderDescriptor(basePS + "/" + "Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_gradient;

        /// <summary>
        /// Uses the same entry point as ps_gradient, but the USE_COLOR_ATTRIBUTE macro builds a
        /// second variant that also takes the per-vertex color. PositionColorGradient returns it
        /// when both a gradient texture and source color are on.
        /// </summary>
        [ShaderDescriptor(basePS + "/" + "Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_COLOR_ATTRIBUTE", "1")]
        PixelShaderResource ps_attribute_gradient_multiply;


        public PixelShaderResource PositionOnly()
        {
            return ps_constant;
        }

        public PixelShaderResource PositionColor()
        {
            return ps_attribute_constant_multiply;
        }

        public PixelShaderResource PositionGradient()
        {
            return ps_gradient;
        }

        public PixelShaderResource PositionColorGradient()
        {
            return ps_attribute_gradient_multiply;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref ps_constant);
            Utilities.SafeDispose(ref ps_attribute_constant_multiply);

            Utilities.SafeDispose(ref ps_gradient);
            Utilities.SafeDispose(ref ps_attribute_gradient_multiply);
        }
    }
}
