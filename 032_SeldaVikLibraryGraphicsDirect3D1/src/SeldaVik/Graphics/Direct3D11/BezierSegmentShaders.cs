/*
 * Selects the shader stages for tessellated Bezier line segments from precompiled variants. Each
 * shader field is tagged with its file, entry point and macros. The array fields hold several
 * compiled variants, and GetPipeline reaches them through a bit index built from the renderer
 * options and the selection options. It pairs the shared vertex and hull stages with a quadratic
 * or cubic domain shader, the renderer's optional extrusion geometry shader and a matching pixel
 * shader in one PipelineState.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A set of tesselation pixel and vertex stages used to render
    /// Line segments
    /// </summary>
    public sealed class BezierSegmentShaders : IDisposable
    {
        /// <summary>
        /// GetPipeline turns these flags into variant indices; the default value selects the
        /// quadratic, uncoloured, untextured case.
        /// </summary>
        public struct ShaderSelectionOptions
        {
            public bool EnableColor;
            public bool IsTextured;
            public bool IsCubic;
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
        /// GetPipeline indexes this array from 0 to 7, so it must hold at least eight variants;
        /// ds_cubic is indexed the same way.
        /// </summary>
        [ShaderDescriptor(baseDS + "/BezierTesselation.fx", "DS_Quadratic_VertexID", ShaderByteCodeType.DomainShader)]
        [ShaderBoolMacro("OUTPUT_CLIP_SPACE", ShaderBoolMacro.Mode.Define)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Define)]
        [ShaderBoolMacro("OUTPUT_TEXCOORD", ShaderBoolMacro.Mode.Define)]
        private DomainShaderResource[] ds_quadratic;

        [ShaderDescriptor(baseDS + "/BezierTesselation.fx", "DS_Cubic_VertexID", ShaderByteCodeType.DomainShader)]
        [ShaderBoolMacro("OUTPUT_CLIP_SPACE", ShaderBoolMacro.Mode.Define)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Define)]
        [ShaderBoolMacro("OUTPUT_TEXCOORD", ShaderBoolMacro.Mode.Define)]
        private DomainShaderResource[] ds_cubic;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_constant;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_attribute_constant_multiply;

        /// <summary>
        /// Only indices 0 and 1 are read, chosen by whether vertex colour is enabled.
        /// </summary>
        [ShaderDescriptor(basePS + "/Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("USE_COLOR_ATTRIBUTE", ShaderBoolMacro.Mode.Define)]
        private PixelShaderResource[] ps_textured;

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref hs);
            Utilities.SafeDisposeAll(ds_quadratic);
            Utilities.SafeDisposeAll(ds_cubic);
            Utilities.SafeDispose(ref ps_constant);
            Utilities.SafeDispose(ref ps_attribute_constant_multiply);
            Utilities.SafeDisposeAll(ps_textured);
        }

        public PipelineState GetPipeline(   LineSegmentRendererOptions rendererOptions,
                                            ShaderSelectionOptions options)
        {
            var c = options.IsCubic ? this.ds_cubic : this.ds_quadratic;

            // The index sums three bits: 4 when the renderer has no extrusion geometry shader, 2
            // for colour and 1 for texturing. For example, no geometry shader with colour and
            // texture gives 4 + 2 + 1 = 7, and a geometry shader with neither gives 0.
            int bits = rendererOptions.ExtrudeGeometryShader == null ? 4 : 0;
            if (options.EnableColor)
            {
                bits += 2;
            }
            if (options.IsTextured)
            {
                bits++;
            }
            var ds = c[bits];
            PixelShaderResource ps;
            if (options.IsTextured)
            {
                // Texturing picks the gradient variant with or without the colour attribute;
                // otherwise colour selects the shader that multiplies the vertex attribute by the
                // constant.
                int index = options.EnableColor ? 1 : 0;
                ps = this.ps_textured[index];
            }
            else
            {
                ps = options.EnableColor ? this.ps_attribute_constant_multiply : this.ps_constant;
            }
            

            // The geometry stage is null exactly when bit 4 was set above.
            return new PipelineState(vs, hs, ds, rendererOptions.ExtrudeGeometryShader, ps);
        }
    }

}
