/*
 * Provides one pipeline for cube-map texturing in object space: GetCubeMapObjectSpace passes the
 * vertex shader of a VertexShaderWithBindingContext and the TextureCube pixel shader to
 * PipelineState.VSPS. It also returns that vertex shader's binding context through an out
 * parameter. Dispose disposes both attributed shader fields.
 */
using System;
using SD = System.Drawing;
using SharpDX;
using SharpDX.DXGI;
using SD11 = SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Default Shaders", SchaderCollectionStorage.PreferShared)]
	public sealed class CubemapShaders : System.IDisposable {
		const string		baseVS = "/fx/base/VS/";
		const string		basePS = "/fx/base/PS/";

		[ShaderDescriptor(basePS+"/TextureCube.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				ps_cubeMap;

		[ShaderDescriptor(baseVS+"/TransformCamera_Position.fx", "VS_Object", ShaderByteCodeType.VertexShader)]
		VertexShaderWithBindingContext	transformPosition_cubeMap_object_VS;


		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref ps_cubeMap);
			SeldaVik.Core.Utilities.SafeDispose(ref transformPosition_cubeMap_object_VS);
		}

		public PipelineState GetCubeMapObjectSpace (out GeometryBindingContext bindingContext) {
			// The binding context comes from the same object as the vertex shader, so the geometry
			// layout handed back matches the shader returned.
			bindingContext = transformPosition_cubeMap_object_VS.BindingContext;
			return PipelineState.VSPS( transformPosition_cubeMap_object_VS.VertexShader, ps_cubeMap );
		}
	}
}
