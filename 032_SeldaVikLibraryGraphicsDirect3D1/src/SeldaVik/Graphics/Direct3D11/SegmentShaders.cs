/*
 * Groups the shader variants and pipeline combinations used to draw 3D line segments. Each private
 * field carries attributes that name a shader source file, an entry point, a pipeline stage and
 * optional preprocessor macros. Nothing in this class assigns the fields: Create hands a new
 * instance to the device's InjectShaders, and the public properties then pair the fields into
 * vertex, geometry and pixel pipelines through PipelineState.VS_GS_PS.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class SegmentShaders
    {
        /// <summary>
        /// Folder prefixes joined at compile time with each descriptor's file name, so changing one
        /// prefix moves every shader of that stage.
        /// </summary>
        private const string baseVS = "/fx/base/VS/", baseGS = "/fx/base/GS/", basePS = "/fx/base/PS/";

        [ShaderDescriptor(baseVS + "/Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShader vs_position;

        /// <summary>
        /// Same file and entry point as vs_position; only the macro list differs, so each field is
        /// a separate variant compiled from one source.
        /// </summary>
        [ShaderDescriptor(baseVS + "/Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        VertexShader vs_position_color;

        /// <summary>
        /// Used only by the *_Indexed pipelines, which otherwise reuse the same geometry and pixel
        /// shaders as their non-indexed counterparts.
        /// </summary>
        [ShaderDescriptor(baseVS + "/Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("SEGMENT_FETCH_MODE", "3")]
        VertexShader vs_position_indexed;

        [ShaderDescriptor(baseVS + "/Segment3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("SEGMENT_FETCH_MODE", "3")]
        VertexShader vs_position_color_indexed;

        [ShaderDescriptor(baseGS + "/Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShader gs_position;

        [ShaderDescriptor(baseGS + "/Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        GeometryShader gs_position_color;

        /// <summary>
        /// The OUTPUT_TEXCOORD variants feed the Textured_Gradient1d pixel shaders in the
        /// Wire_Gradient pipelines.
        /// </summary>
        [ShaderDescriptor(baseGS + "/Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShader gs_position_uv;

        [ShaderDescriptor(baseGS + "/Segment3d_Line.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("OUTPUT_TEXCOORD", "1")]
        GeometryShader gs_position_color_uv;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        PixelShader ps_constant;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShader ps_attribute_constant_multiply;

        [ShaderDescriptor(basePS + "/Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShader ps_gradient;

        [ShaderDescriptor(basePS + "/Textured_Gradient1d.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_COLOR_ATTRIBUTE", "1")]
        PixelShader ps_attribute_gradient_multiply;

        /// <summary>
        /// Each read calls VS_GS_PS with the current field values. A vertex shader with
        /// ENABLE_COLOR_BUFFER is always paired with an ENABLE_COLOR geometry shader and a pixel
        /// shader that reads a color attribute.
        /// </summary>
        public PipelineState Wire_Constant { get { return PipelineState.VS_GS_PS(vs_position, gs_position, ps_constant); } }
        public PipelineState Wire_ColorBuffer { get { return PipelineState.VS_GS_PS(vs_position_color, gs_position_color, ps_attribute_constant_multiply); } }
        public PipelineState Wire_Gradient { get { return PipelineState.VS_GS_PS(vs_position, gs_position_uv, ps_gradient); } }
        public PipelineState Wire_Gradient_Attribute { get { return PipelineState.VS_GS_PS(vs_position_color, gs_position_color_uv, ps_attribute_gradient_multiply); } }

        public PipelineState Wire_Constant_Indexed { get { return PipelineState.VS_GS_PS(vs_position_indexed, gs_position, ps_constant); } }
        public PipelineState Wire_ColorBuffer_Indexed { get { return PipelineState.VS_GS_PS(vs_position_color_indexed, gs_position_color, ps_attribute_constant_multiply); } }
        public PipelineState Wire_Gradient_Indexed { get { return PipelineState.VS_GS_PS(vs_position_indexed, gs_position_uv, ps_gradient); } }
        public PipelineState Wire_Gradient_Attribute_Indexed { get { return PipelineState.VS_GS_PS(vs_position_color_indexed, gs_position_color_uv, ps_attribute_gradient_multiply); } }

        /// <summary>
        /// Build instances through this method, because the implicit public constructor leaves
        /// every shader field unset until InjectShaders receives the instance.
        /// </summary>
        public static SegmentShaders Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            var s = new SegmentShaders();
            graphicsDevice.InjectShaders(s);
            return s;
        }
    }
}
