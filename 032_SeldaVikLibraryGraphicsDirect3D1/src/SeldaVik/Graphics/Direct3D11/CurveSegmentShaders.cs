/*
 * Selects the shader stages for tessellated curve segments from precompiled variants declared on
 * its fields. GetPipeline turns the renderer options and the selection flags into a bit index into
 * the domain shader variants. It then picks a pixel shader for colour and texturing, and returns
 * them in one PipelineState with the shared vertex and hull stages and the renderer's optional
 * extrusion geometry shader.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class CurveSegmentShaders : IDisposable
    {
        /// <summary>
        /// With both flags false, GetPipeline uses the constant-colour pixel shader.
        /// </summary>
        public struct ShaderSelectionOptions
        {
            public bool EnableColor;
            public bool IsTextured;
        }

        private const string baseVS = "/fx/base/VS/";
        private const string baseHS = "/fx/base/HS/";
        private const string baseDS = "/fx/base/DS/";
        private const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(baseVS + "/VertexID.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderResource vs;

        [ShaderDescriptor(baseHS + "/LineTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
        private HullShaderResource hs;

        /// <summary>
        /// Indexed from 0 to 7 by GetPipeline, so at least eight variants are required here.
        /// </summary>
        [ShaderDescriptor(baseDS + "/CurveTesselation.fx", "DS", ShaderByteCodeType.DomainShader)]
        [ShaderBoolMacro("OUTPUT_CLIP_SPACE", ShaderBoolMacro.Mode.Define)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Define)]
        [ShaderBoolMacro("OUTPUT_TEXCOORD", ShaderBoolMacro.Mode.Define)]
        private DomainShaderResource[] ds_screen;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_constant;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_attribute_constant_multiply;

        [ShaderDescriptor(basePS + "/Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("USE_COLOR_ATTRIBUTE", ShaderBoolMacro.Mode.Define)]
        private PixelShaderResource[] ps_textured;


        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref hs);
            Utilities.SafeDisposeAll(ds_screen);
            Utilities.SafeDispose(ref ps_constant);
            Utilities.SafeDispose(ref ps_attribute_constant_multiply);
            Utilities.SafeDisposeAll(ps_textured);
        }

        public PipelineState GetPipeline(   LineSegmentRendererOptions rendererOptions,
                                            ShaderSelectionOptions options)
        {
            // The index is 4 when no extrusion geometry shader is set, plus 2 for colour and 1 for
            // texturing. For example, a geometry shader with texture only gives index 1.
            int bits = rendererOptions.ExtrudeGeometryShader == null ? 4 : 0;
            if (options.EnableColor)
            {
                bits += 2;
            }
            if (options.IsTextured)
            {
                bits++;
            }
            var ds = ds_screen[bits];
            PixelShaderResource ps;
            // Only indices 0 and 1 of ps_textured are used, chosen by the colour flag.
            if (options.IsTextured)
            {
                int index = options.EnableColor ? 1 : 0;
                ps = this.ps_textured[index];
            }
            else
            {
                ps = options.EnableColor ? this.ps_attribute_constant_multiply : this.ps_constant;
            }
            

            // The extrusion shader is passed through as the geometry stage and may be null.
            return new PipelineState(vs, hs, ds, rendererOptions.ExtrudeGeometryShader, ps);
        }
    }
}
