/*
 * Holds one sprite shader set for point geometry. Each shader field carries a ShaderDescriptor
 * naming a file, entry point and stage, and optional ShaderMacro defines. Create passes a new
 * instance to the device's InjectShaders, and this class assigns the fields nowhere else. Four
 * vertex shader variants differ by the vertex-color and texture-color defines, and their binding
 * contexts are the layouts a source tries. Each pipeline state property pairs one vertex shader
 * with a geometry shader and a pixel shader, calling PipelineState.VS_GS_PS on every read.
 */
using SeldaVik;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	public sealed class SpriteShadersGeometrySource
	{
		#region Shader Paths
		/// <summary>
		/// These are the bases for shader file paths, and each descriptor joins one to a file name
		/// by constant string concatenation.
		/// </summary>
		const string baseVS = "/fx/base/VS/"; // Must end in a '/'
		const string baseGS = "/fx/base/GS/"; // Must end in a '/'
		const string basePS = "/fx/base/PS/"; // Must end in a '/'
		#endregion

		#region Shaders and BindingContexts
		/// <summary>
		/// This vertex shader has no defines; its binding context is the position-only layout, and
		/// it feeds the Constant, TextureConstant and TextureConstant_AlphaClip states.
		/// </summary>
		[ShaderDescriptor(baseVS + "/Sprites3d_GeometrySource.fx", "VS", ShaderByteCodeType.VertexShader)]
		VertexShaderWithBindingContext vs_position;

		[ShaderDescriptor(baseVS + "/Sprites3d_GeometrySource.fx", "VS", ShaderByteCodeType.VertexShader)]
		[ShaderMacro("ENABLE_VERTEX_COLOR", "1")]
		VertexShaderWithBindingContext vs_position_vertexColor;

		/// <summary>
		/// This is the ENABLE_TEXTURE_COLOR build of the same entry point. GeometrySpriteSource
		/// binds its context when the geometry has texture coordinates but no color.
		/// </summary>
		[ShaderDescriptor(baseVS + "/Sprites3d_GeometrySource.fx", "VS", ShaderByteCodeType.VertexShader)]
		[ShaderMacro("ENABLE_TEXTURE_COLOR", "1")]
		VertexShaderWithBindingContext vs_position_textureColor;

		[ShaderDescriptor(baseVS + "/Sprites3d_GeometrySource.fx", "VS", ShaderByteCodeType.VertexShader)]
		[ShaderMacro("ENABLE_VERTEX_COLOR", "1")]
		[ShaderMacro("ENABLE_TEXTURE_COLOR", "1")]
		VertexShaderWithBindingContext vs_position_vertexColor_textureColor;

		/// <summary>
		/// Three builds of one geometry shader exist: one with no defines, one with ENABLE_COLOR,
		/// and one with ENABLE_COLOR plus OUTPUT_TEXCOORD set to 0. The last is paired only with
		/// ps_attribute_constant_multiply in the states below.
		/// </summary>
		[ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
		GeometryShaderResource gs_position;

		[ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
		[ShaderMacro("ENABLE_COLOR", "1")]
		GeometryShaderResource gs_position_color;

		[ShaderDescriptor(baseGS + "/Sprites3d.fx", "GS", ShaderByteCodeType.GeometryShader)]
		[ShaderMacro("ENABLE_COLOR", "1")]
		[ShaderMacro("OUTPUT_TEXCOORD", "0")]
		GeometryShaderResource gs_position_color_only;
		#endregion

		#region PixelShaders
		/// <summary>
		/// There are six pixel shaders from three files: SolidColor.fx, Textured.fx and
		/// TexturedPS_AlphaClip.fx. The latter two each supply a PS_Constant_Multiply and a
		/// PS_Vertex_Constant_Multiply build.
		/// </summary>
		[ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_constant;

		[ShaderDescriptor(basePS + "/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_attribute_constant_multiply;

		[ShaderDescriptor(basePS + "/Textured.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_texture_constant_multiply;

		[ShaderDescriptor(basePS + "/Textured.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_texture_attribute_constant_multiply;

		[ShaderDescriptor(basePS + "/TexturedPS_AlphaClip.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_texture_constant_multiply_alphaclip;

		[ShaderDescriptor(basePS + "/TexturedPS_AlphaClip.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_texture_attribute_constant_multiply_alphaclip;
		#endregion

		#region [ Exported Context ]
		/// <summary>
		/// These are the layouts GeometrySpriteSource tries with TryAttachGeometry, richest first.
		/// Each returns the BindingContext of the matching vertex shader field.
		/// </summary>
		public GeometryBindingContext PositionContext
		{
			get
			{
				return vs_position.BindingContext;
			}
		}

		public GeometryBindingContext PositionColorContext
		{
			get
			{
				return vs_position_vertexColor.BindingContext;
			}
		}

		public GeometryBindingContext PositionTexCoordContext
		{
			get
			{
				return vs_position_textureColor.BindingContext;
			}
		}

		public GeometryBindingContext PositionTexCoordColorContext
		{
			get
			{
				return vs_position_vertexColor_textureColor.BindingContext;
			}
		}
		#endregion

		#region [ Exported States ]
		/// <summary>
		/// The three states built on vs_position use gs_position, which has no color define. Every
		/// other state uses a geometry shader built with ENABLE_COLOR.
		/// </summary>
		public PipelineState Constant
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position.VertexShader, gs_position, ps_constant);
			}
		}

		public PipelineState TextureConstant
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position.VertexShader, gs_position, ps_texture_constant_multiply);
			}
		}

		public  PipelineState TextureConstant_AlphaClip
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position.VertexShader, gs_position, ps_texture_constant_multiply_alphaclip);
			}
		}

		public PipelineState VertexColor
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_vertexColor.VertexShader, gs_position_color_only, ps_attribute_constant_multiply);
			}
		}

		public PipelineState VertexColor_TextureColor
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_vertexColor.VertexShader, gs_position_color, ps_texture_attribute_constant_multiply);
			}
		}

		/// <summary>
		/// Example: VertexColor_AlphaClip pairs the vertex-color vertex shader with
		/// gs_position_color and the alpha-clip file's PS_Vertex_Constant_Multiply.
		/// VertexColor_TextureColor differs from it only in the pixel shader.
		/// </summary>
		public PipelineState VertexColor_AlphaClip
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_vertexColor.VertexShader, gs_position_color, ps_texture_attribute_constant_multiply_alphaclip);
			}
		}

		public PipelineState TextureSpriteColor
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_textureColor.VertexShader, gs_position_color_only, ps_attribute_constant_multiply);
			}
		}

		public PipelineState TextureSpriteColor_TextureColor
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_textureColor.VertexShader, gs_position_color, ps_texture_attribute_constant_multiply);
			}
		}

		public PipelineState TextureSpriteColor_AlphaClip
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_textureColor.VertexShader, gs_position_color, ps_texture_attribute_constant_multiply_alphaclip);
			}
		}

		public PipelineState VertexColor_TextureSpriteColor
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_vertexColor_textureColor.VertexShader, gs_position_color_only, ps_attribute_constant_multiply);
			}
		}

		public PipelineState VertexColor_TextureSpriteColor_TextureColor
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_vertexColor_textureColor.VertexShader, gs_position_color, ps_texture_attribute_constant_multiply);
			}
		}

		public PipelineState VertexColor_TextureSpriteColor_AlphaClip
		{
			get
			{
				return PipelineState.VS_GS_PS(vs_position_vertexColor_textureColor.VertexShader, gs_position_color, ps_texture_attribute_constant_multiply_alphaclip);
			}
		}
		#endregion

		#region [constructors]
		/// <summary>
		/// Creates a new SpriteShaders class
		/// </summary>
		/// <param name="graphicsDevice">The device that is used to create its resources.</param>
		public static SpriteShadersGeometrySource Create(Direct3D11GraphicsDevice graphicsDevice)
		{
			// Every property reads fields that only InjectShaders can have set, so instances are
			// meant to come from here rather than from the constructor.
			var shaders = new SpriteShadersGeometrySource();
			graphicsDevice.InjectShaders(shaders);
			return shaders;
		}
		#endregion
	}
}
