/*
 * Groups the shader variants and pipeline combinations used to draw 3D sprites from buffer data.
 * Each private field names, through attributes, a shader file, an entry point, a stage and the
 * preprocessor macros that select its variant. Nothing in this class assigns the fields. Create
 * passes a new instance to the device's InjectShaders, and the public properties then combine one
 * vertex, one geometry and one pixel shader per pipeline through PipelineState.VS_GS_PS. The
 * combinations follow a fixed rule: the macros on the vertex shader decide which geometry and
 * pixel variants may follow it.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class SpriteShaders
    {
        /// <summary>
        /// Stage folder prefixes joined at compile time with each descriptor's file name.
        /// </summary>
        const string baseVS = "/fx/base/VS/", baseGS = "/fx/base/GS/", basePS = "/fx/base/PS/";

        /// <summary>
        /// The twelve vertex shader fields all come from one file and one entry point. They cover
        /// every combination of ENABLE_COLOR_BUFFER, ENABLE_SIZE_BUFFER and
        /// TEXTURESLICE_OUTPUT_MODE, with the mode absent, 1 or 2: 2 × 2 × 3 = 12. This first group
        /// of four sets no slice mode.
        /// </summary>
        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs_position;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        VertexShaderResource vs_position_color;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        VertexShaderResource vs_position_size;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        VertexShaderResource vs_position_color_size;


        /// <summary>
        /// TEXTURESLICE_OUTPUT_MODE 1 group; it is used only by the pipeline properties whose names
        /// end in _VertexID.
        /// </summary>
        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1")]
        VertexShaderResource vs_position_sliceVertexID;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1")]
        VertexShaderResource vs_position_color_sliceVertexID;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1")]
        VertexShaderResource vs_position_size_sliceVertexID;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1")]
        VertexShaderResource vs_position_color_size_sliceVertexID;


        /// <summary>
        /// TEXTURESLICE_OUTPUT_MODE 2 group; it is used only by the pipeline properties whose names
        /// end in _BufferID or _IDBuffer.
        /// </summary>
        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2")]
        VertexShaderResource vs_position_sliceIDBuffer;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2")]
        VertexShaderResource vs_position_color_sliceIDBuffer;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2")]
        VertexShaderResource vs_position_size_sliceIDBuffer;

        [ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("ENABLE_COLOR_BUFFER", "1")]
        [ShaderMacro("ENABLE_SIZE_BUFFER", "1")]
        [ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2")]
        VertexShaderResource vs_position_color_size_sliceIDBuffer;


        /// <summary>
        /// The geometry variants switch ENABLE_COLOR and ENABLE_SIZE so that they match the vertex
        /// variant feeding them. A color vertex shader is always followed by an ENABLE_COLOR
        /// geometry shader, and a size vertex shader by an ENABLE_SIZE one.
        /// </summary>
        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs_position;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        GeometryShaderResource gs_position_color;

        /// <summary>
        /// The _only variants set OUTPUT_TEXCOORD to 0. Every pipeline that uses one has
        /// PS_Constant or PS_Vertex_Constant_Multiply from SolidColor.fx as its pixel stage, so no
        /// texture is sampled.
        /// </summary>
        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("OUTPUT_TEXCOORD", "0")]
        GeometryShaderResource gs_position_color_only;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_SIZE", "1")]
        GeometryShaderResource gs_position_size;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_SIZE", "1")]
        [ShaderMacro("OUTPUT_TEXCOORD", "0")]
        GeometryShaderResource gs_position_size_only;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("ENABLE_SIZE", "1")]
        GeometryShaderResource gs_position_color_size;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("ENABLE_SIZE", "1")]
        [ShaderMacro("OUTPUT_TEXCOORD", "0")]
        GeometryShaderResource gs_position_color_size_only;

        /// <summary>
        /// The ENABLE_TEXTUREINDEX variants are used only with the Textured_Array pixel shaders and
        /// with a vertex shader that has a TEXTURESLICE_OUTPUT_MODE set.
        /// </summary>
        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        GeometryShaderResource gs_position_slice;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        GeometryShaderResource gs_position_color_slice;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_SIZE", "1")]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        GeometryShaderResource gs_position_size_slice;

        [ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderMacro("ENABLE_COLOR", "1")]
        [ShaderMacro("ENABLE_SIZE", "1")]
        [ShaderMacro("ENABLE_TEXTUREINDEX", "1")]
        GeometryShaderResource gs_position_color_size_slice;


        /// <summary>
        /// Each pixel file is compiled at two entry points. PS_Vertex_Constant_Multiply is used
        /// only after an ENABLE_COLOR_BUFFER vertex shader. PS_Constant and PS_Constant_Multiply
        /// are used only after vertex shaders without that macro.
        /// </summary>
        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_constant;

        [ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_attribute_constant_multiply;

        [ShaderDescriptor(basePS + "/Textured.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_texture_constant_multiply;

        [ShaderDescriptor(basePS + "/Textured.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_texture_attribute_constant_multiply;

        /// <summary>
        /// The AlphaClip pixel shaders appear only in the *_AlphaClip pipelines, which otherwise
        /// match their plain textured counterparts field for field.
        /// </summary>
        [ShaderDescriptor(basePS + "/TexturedPS_AlphaClip.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_texture_constant_multiply_alphaclip;

        [ShaderDescriptor(basePS + "/TexturedPS_AlphaClip.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_texture_attribute_constant_multiply_alphaclip;

        /// <summary>
        /// These are used only in the slice pipelines, together with the ENABLE_TEXTUREINDEX
        /// geometry variants.
        /// </summary>
        [ShaderDescriptor(basePS + "/Textured_Array.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_texturearray_constant_multiply;

        [ShaderDescriptor(basePS + "/Textured_Array.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_texturearray_attribute_constant_multiply;

        /// <summary>
        /// Each property read calls VS_GS_PS with the three current field values. Constant uses the
        /// textured-capable gs_position rather than an _only variant, while the color and size
        /// solid pipelines below use _only variants.
        /// </summary>
        public PipelineState Constant { get { return PipelineState.VS_GS_PS(vs_position, gs_position, ps_constant); } }

        public PipelineState TextureConstant { get { return PipelineState.VS_GS_PS(vs_position, gs_position, ps_texture_constant_multiply); } }

        /// <summary>
        /// The VertexID and BufferID pipelines share their geometry and pixel shaders and differ
        /// only in the slice mode of the vertex shader, 1 or 2.
        /// </summary>
        public PipelineState TextureArrayConstant_VertexID { get { return PipelineState.VS_GS_PS(vs_position_sliceVertexID, gs_position_slice, ps_texturearray_constant_multiply); } }
        public PipelineState TextureArrayConstant_BufferID { get { return PipelineState.VS_GS_PS(vs_position_sliceIDBuffer, gs_position_slice, ps_texturearray_constant_multiply); } }

        /// <summary>
        /// Returns the same shader triple as ConstantColor_BufferSize, so both names give identical
        /// pipelines.
        /// </summary>
        public PipelineState ConstantColorSizeBuffer { get { return PipelineState.VS_GS_PS(vs_position_size, gs_position_size_only, ps_constant); } }

        public PipelineState TextureConstant_AlphaClip { get { return PipelineState.VS_GS_PS(vs_position, gs_position, ps_texture_constant_multiply_alphaclip); } }

        /// <summary>
        /// Pairs the color vertex shader with the no-texcoord geometry variant and the vertex-color
        /// solid pixel shader. TextureColorBuffer below swaps in gs_position_color and a textured
        /// pixel shader.
        /// </summary>
        public PipelineState ColorBuffer { get { return PipelineState.VS_GS_PS(vs_position_color, gs_position_color_only, ps_attribute_constant_multiply); } }

        public PipelineState TextureColorBuffer { get { return PipelineState.VS_GS_PS(vs_position_color, gs_position_color, ps_texture_attribute_constant_multiply); } }

        public PipelineState TextureColorBuffer_AlphaClip { get { return PipelineState.VS_GS_PS(vs_position_color, gs_position_color, ps_texture_attribute_constant_multiply_alphaclip); } }

        public PipelineState TextureArrayColorBuffer_VertexID { get { return PipelineState.VS_GS_PS(vs_position_color_sliceVertexID, gs_position_color_slice, ps_texturearray_attribute_constant_multiply); } }
        public PipelineState TextureArrayColorBuffer_BufferID { get { return PipelineState.VS_GS_PS(vs_position_color_sliceIDBuffer, gs_position_color_slice, ps_texturearray_attribute_constant_multiply); } }

        public PipelineState ConstantColor_BufferSize { get { return PipelineState.VS_GS_PS(vs_position_size, gs_position_size_only, ps_constant); } }

        public PipelineState TextureColor_BufferSize { get { return PipelineState.VS_GS_PS(vs_position_size, gs_position_size, ps_texture_constant_multiply); } }

        public PipelineState TextureColor_BufferSize_AlphaClip { get { return PipelineState.VS_GS_PS(vs_position_size, gs_position_size, ps_texture_constant_multiply_alphaclip); } }

        public PipelineState TextureArrayColor_BufferSize_VertexID { get { return PipelineState.VS_GS_PS(vs_position_size_sliceVertexID, gs_position_size_slice, ps_texturearray_constant_multiply); } }
        public PipelineState TextureArrayColor_BufferSize_IDBuffer { get { return PipelineState.VS_GS_PS(vs_position_size_sliceIDBuffer, gs_position_size_slice, ps_texturearray_constant_multiply); } }

        /// <summary>
        /// Color and size from buffers without a texture: gs_position_color_size_only drops
        /// texcoords for the SolidColor.fx vertex-color pixel shader.
        /// </summary>
        public PipelineState Constant_ColorBuffer_BufferSize { get { return PipelineState.VS_GS_PS(vs_position_color_size, gs_position_color_size_only, ps_attribute_constant_multiply); } }

        public PipelineState Texture_ColorBuffer_BufferSize { get { return PipelineState.VS_GS_PS(vs_position_color_size, gs_position_color_size, ps_texture_attribute_constant_multiply); } }

        public PipelineState Texture_ColorBuffer_BufferSize_AlphaClip { get { return PipelineState.VS_GS_PS(vs_position_color_size, gs_position_color_size, ps_texture_attribute_constant_multiply_alphaclip); } }

        public PipelineState TextureArray_ColorBuffer_BufferSize_VertexID { get { return PipelineState.VS_GS_PS(vs_position_color_size_sliceVertexID, gs_position_color_size_slice, ps_texturearray_attribute_constant_multiply); } }
        public PipelineState TextureArray_ColorBuffer_BufferSize_IDBuffer { get { return PipelineState.VS_GS_PS(vs_position_color_size_sliceIDBuffer, gs_position_color_size_slice, ps_texturearray_attribute_constant_multiply); } }

        /// <summary>
        /// Build instances through this method, because the implicit public constructor leaves
        /// every shader field unset until InjectShaders receives the instance.
        /// </summary>
        public static SpriteShaders Create(Direct3D11GraphicsDevice graphicsDevice)
        {
            var s = new SpriteShaders();
            graphicsDevice.InjectShaders(s);
            return s;
        }
    }
}
