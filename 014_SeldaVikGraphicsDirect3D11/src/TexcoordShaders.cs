/*
 * Holds three vertex-shader wrappers and eleven pixel shaders, each field tagged with a
 * ShaderDescriptor giving a source path, entry point and stage, and pairs them into PipelineState
 * values on request. The fields are never assigned in this class, so they must be filled before
 * any getter runs. Every getter builds its pair through PipelineState.VSPS and returns, through an
 * out parameter, a binding context taken from one of the vertex wrappers. Dispose releases all
 * fourteen fields.
 */
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Provides access to texture coordinates related shaders.
    /// </summary>
    [ShaderCollection("Draw UV", SchaderCollectionStorage.PreferShared)]
    public sealed class TexcoordShaders : IDisposable
    {
        /// <summary>
        /// Paths are joined by plain concatenation, so baseVS + "/TransformCamera.fx" gives
        /// "/fx/base/VS//TransformCamera.fx".
        /// </summary>
        private const string baseVS = @"/fx/base/VS/";
        private const string basePS = @"/fx/base/PS/";

        #region Vertex shaders

        /// <summary>
        /// Its binding context is the one most getters hand out, even when they pair it with a
        /// different vertex shader.
        /// </summary>
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture", ShaderByteCodeType.VertexShader)]
        private VertexShaderWithBindingContext transformPosition_UV_VS;

        /// <summary>
        /// Supplies the vertex shader for the draw-UV, packed-alpha, color-slice and full-clip
        /// pipelines; only the color-slice getters also take its binding context.
        /// </summary>
        [ShaderDescriptor(baseVS + "/TransformCamera.fx", "VS_Position_Texture_TransformUV", ShaderByteCodeType.VertexShader)]
        private VertexShaderWithBindingContext transformPosition_TransformUV_VS;

        /// <summary>
        /// Vertex shader for the four UV-slice and screen-slice pipelines, whose binding context
        /// comes from transformPosition_UV_VS.
        /// </summary>
        [ShaderDescriptor(baseVS + "/UVObjectSpace.fx", "VS", ShaderByteCodeType.VertexShader)]
        private VertexShaderWithBindingContext transformPosition_UVObjectSpace;

		/// <summary>
		/// Disposes of all disposable fields in the instance.
		/// </summary>
		public void Dispose()
		{
			// Each vertex wrapper's Dispose releases both its shader and its binding context, so
			// the binding contexts handed out by the getters are released here too. Call this only
			// once every pipeline state and binding context obtained from this instance is no
			// longer used.
			Utilities.SafeDispose(ref transformPosition_TransformUV_VS);
			Utilities.SafeDispose(ref transformPosition_UVObjectSpace);
			Utilities.SafeDispose(ref transformPosition_UV_VS);

			// The eleven pixel shaders are released in turn, each field passed by reference.
			Utilities.SafeDispose(ref ps_drawuv);
			Utilities.SafeDispose(ref ps_drawuv_packedalpha);
			Utilities.SafeDispose(ref ps_drawuv_packedalpha_screen);
			Utilities.SafeDispose(ref ps_slicex);
			Utilities.SafeDispose(ref ps_slicey);
			Utilities.SafeDispose(ref ps_screenslicex);
			Utilities.SafeDispose(ref ps_screenslicey);
			Utilities.SafeDispose(ref ps_slicecolorx);
			Utilities.SafeDispose(ref ps_slicecolory);
			Utilities.SafeDispose(ref ps_fullclipobject);
			Utilities.SafeDispose(ref ps_fullclipscreen);
		}
		#endregion

		#region Pixel shaders

		/// <summary>
		/// Pixel shaders from DrawUVPS.fx, paired with the TransformUV vertex shader.
		/// </summary>
		[ShaderDescriptor(basePS + "/DrawUVPS.fx", "PS_UV", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_drawuv;

        [ShaderDescriptor(basePS + "/DrawUVPS.fx", "PS_UV_Alpha", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_drawuv_packedalpha;

        [ShaderDescriptor(basePS + "/DrawUVPS.fx", "PS_UV_ScreenSpace", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_drawuv_packedalpha_screen;

        /// <summary>
        /// Slice pixel shaders from DrawUV_SliceClip.fx; the getters pair them with the
        /// UVObjectSpace vertex shader.
        /// </summary>
        [ShaderDescriptor(basePS + "/DrawUV_SliceClip.fx", "PS_UV_SliceX", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_slicex;

        [ShaderDescriptor(basePS + "/DrawUV_SliceClip.fx", "PS_UV_SliceY", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_slicey;

        [ShaderDescriptor(basePS + "/DrawUV_SliceClip.fx", "PS_Screen_SliceX", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_screenslicex;

        [ShaderDescriptor(basePS + "/DrawUV_SliceClip.fx", "PS_Screen_SliceY", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_screenslicey;

        /// <summary>
        /// For these color slice shaders, the getters take both the vertex shader and the binding
        /// context from transformPosition_TransformUV_VS.
        /// </summary>
        [ShaderDescriptor(basePS + "/SolidColor_SliceClip.fx", "PS_Color_SliceX", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_slicecolorx;

        [ShaderDescriptor(basePS + "/SolidColor_SliceClip.fx", "PS_Color_SliceY", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_slicecolory;

        /// <summary>
        /// Full-clip shaders from DrawUV_FullClip.fx, one per output entry point.
        /// </summary>
        [ShaderDescriptor(basePS + "/DrawUV_FullClip.fx", "PS_ObjectOutput", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_fullclipobject;

        [ShaderDescriptor(basePS + "/DrawUV_FullClip.fx", "PS_ScreenOutput", ShaderByteCodeType.PixelShader)]
        private PixelShaderResource ps_fullclipscreen;
		#endregion

		#region Public methods

		/// <returns>Pipeline state to use the tex01-shader.</returns>
		public PipelineState GetDrawUvPipelineState(out GeometryBindingContext bindingContext)
		{
			// The binding context and the vertex shader come from two different wrappers: the
			// context from VS_Position_Texture and the shader from
			// VS_Position_Texture_TransformUV, both in TransformCamera.fx.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_drawuv);
		}

		/// <returns>Pipeline state to use the tex01-shader with alpha encoding.</returns>
		public PipelineState GetDrawUvAlphaPipelineState(out GeometryBindingContext bindingContext)
		{
			// Same vertex side as GetDrawUvPipelineState; only the pixel shader differs.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_drawuv_packedalpha);
		}

		/// <returns>Pipeline state to use the tex01-shader with alpha encoding and screen space clipping.</returns>
		public PipelineState GetDrawUvAlpha_ScreenSpace_PipelineState(out GeometryBindingContext bindingContext)
		{
			// Same vertex side again, with the PS_UV_ScreenSpace entry point.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_drawuv_packedalpha_screen);
		}

		/// <returns>Pipeline state to use the tex01-shader.</returns>
		public PipelineState GetUVSliceX(out GeometryBindingContext bindingContext)
		{
			// Pairs the object-space UV vertex shader with the VS_Position_Texture binding
			// context.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_UVObjectSpace.VertexShader, ps_slicex);
		}

		/// <returns>Pipeline state to use the tex01-shader.</returns>
		public PipelineState GetUVSliceY(out GeometryBindingContext bindingContext)
		{
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_UVObjectSpace.VertexShader, ps_slicey);
		}

		/// <returns>Pipeline state to use the tex01-shader.</returns>
		public PipelineState GetScreenSliceX(out GeometryBindingContext bindingContext)
		{
			// The screen-slice variants use the same vertex side as the UV-slice getters.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_UVObjectSpace.VertexShader, ps_screenslicex);
		}

		/// <returns>Pipeline state to use the tex01-shader.</returns>
		public PipelineState GetScreenSliceY(out GeometryBindingContext bindingContext)
		{
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_UVObjectSpace.VertexShader, ps_screenslicey);
		}

		/// <returns>Pipeline state to use the color_slice shader.</returns>
		public PipelineState GetColorSliceX(out GeometryBindingContext bindingContext)
		{
			// Here the binding context and the vertex shader come from the same wrapper.
			bindingContext = transformPosition_TransformUV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_slicecolorx);
		}

		/// <returns>Pipeline state to use the color_slice shader.</returns>
		public PipelineState GetColorSliceY(out GeometryBindingContext bindingContext)
		{
			bindingContext = transformPosition_TransformUV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_slicecolory);
		}

		/// <returns>Pipeline state to use the tex01-shader and clip both, the object and screen space.</returns>
		public PipelineState GetDrawUvFullClipObjectPipelineState(out GeometryBindingContext bindingContext)
		{
			// The full-clip getters share the vertex side of GetDrawUvPipelineState and differ
			// only in the pixel shader.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_fullclipobject);
		}

		/// <returns>Pipeline state to use the tex01-shader and clip both, the object and screen space.</returns>
		public PipelineState GetDrawUvFullClipScreenObjectPipelineState(out GeometryBindingContext bindingContext)
		{
			// Pairs the same vertex side with the PS_ScreenOutput entry point.
			bindingContext = transformPosition_UV_VS.BindingContext;
			return PipelineState.VSPS(transformPosition_TransformUV_VS.VertexShader, ps_fullclipscreen);
		}
		#endregion
	}
}
