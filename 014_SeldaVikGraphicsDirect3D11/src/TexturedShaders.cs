using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Device = SharpDX.Direct3D11.Device;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Provides access to texture sampling related shaders.
    /// </summary>
    [ShaderCollection("Textured Shaders", SchaderCollectionStorage.PreferShared)]
    public sealed class TexturedShaders : IDisposable
    {
		#region Private fields

		/// <summary>
		/// Paths are joined to descriptor paths that also start with a slash, giving a doubled
		/// separator.
		/// </summary>
		private const string baseVS = @"/fx/base/VS/";
		private const string basePS = @"/fx/base/PS/";
		private const string baseGS = @"/fx/base/GS/";

		[ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
        private VertexShaderWithBindingContext transformPositionVS;

        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture", ShaderByteCodeType.VertexShader)]
        private VertexShaderWithBindingContext transformPosition_UV_VS;

        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture_TransformUV", ShaderByteCodeType.VertexShader)]
        private VertexShaderWithBindingContext transformPosition_TransformUV_VS;

		/// <summary>
		/// The macro is applied when this geometry shader is compiled, so texture coordinates are
		/// passed through the routing stage.
		/// </summary>
		[ShaderDescriptor(baseGS + "/RouteToArray.fx", "GS", ShaderByteCodeType.GeometryShader)]
		[ShaderMacro("ENABLE_TEXCOORD", "1")]
		private GeometryShaderResource gs_routearray;
		
		[ShaderDescriptor(basePS + "/Textured.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_textured_constant_multiply;

		[ShaderDescriptor(basePS + "/TexturedPS_Load.fx", "PS", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource ps_load_textured_constant_multiply;

		/// <summary>
		/// Disposes of all disposable fields in the instance.
		/// </summary>
		public void Dispose()
        {
			// The geometry shader is released first; order is otherwise free since each field is
			// released on its own.
			Utilities.SafeDispose(ref gs_routearray);
			Utilities.SafeDispose(ref transformPositionVS);
			Utilities.SafeDispose(ref transformPosition_UV_VS);
			Utilities.SafeDispose(ref transformPosition_TransformUV_VS);
			Utilities.SafeDispose(ref ps_textured_constant_multiply);
			Utilities.SafeDispose(ref ps_load_textured_constant_multiply);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Creates a pipeline state structure for drawing routed geometry with texture.
		/// This method should be called at the initialization time.
		/// </summary>
		/// <returns>Pipeline state to use the textureroute-shader.</returns>
		public PipelineState GetPipeline_Route_SliceIndex(out GeometryBindingContext bindingContext)
        {
			// Layout from the plain texture shader with the UV-transforming vertex shader; the
			// geometry shader sits between it and the textured pixel shader.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VS_GS_PS(transformPosition_TransformUV_VS.VertexShader, gs_routearray, ps_textured_constant_multiply);
		}

		/// <summary>
		/// Creates a pipeline state structure for drawing textured geometry.
		/// This method should be called at the initialization time.
		/// </summary>
		/// <returns>Pipeline state to use the texture-shader.</returns>
		public PipelineState GetPipelineState_Sample_Transform_UV(out GeometryBindingContext bindingContext)
		{
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_textured_constant_multiply);
		}

		/// <summary>
		/// Creates a pipeline state structure for drawing textured geometry.
		/// This method should be called at the initialization time.
		/// </summary>
		/// <returns>Pipeline state to use the texture-shader.</returns>
		public PipelineState GetPipelineState_Sample(out GeometryBindingContext bindingContext)
		{
			// This is the only textured preset whose layout and vertex shader come from the same
			// field.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_UV_VS.VertexShader, ps_textured_constant_multiply);
		}

		/// <summary>
		/// Creates a pipeline state structure for drawing textured geometry.
		/// This method should be called at the initialization time.
		/// </summary>
		/// <returns>Pipeline state to use the texture-shader.</returns>
		public PipelineState GetPipelineState_Load(out GeometryBindingContext bindingContext)
		{
			// The load preset binds a position-only layout, so the pixel shader must address the
			// texture without interpolated UVs.
			bindingContext = transformPositionVS.BindingContext;
			return PipelineState.VSPS(transformPositionVS.VertexShader, ps_load_textured_constant_multiply);
		}
		#endregion
	}
}
