/*
 * Provides one pipeline that pairs the Transform_VS_Instanced_Mod vertex shader from
 * TransformColorInstanced.fx with the SolidPSColor.fx pixel shader, returning the vertex shader's
 * binding context through an out parameter; Dispose disposes both.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 {

	[ShaderCollection("Solid Color Buffer Fetch", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SolidColorBufferShaders : System.IDisposable {
		const string baseVS = "/fx/base/VS/";
		const string basePS = "/fx/base/PS/";

		[ShaderDescriptor(baseVS+"/TransformColorInstanced.fx", "Transform_VS_Instanced_Mod", ShaderByteCodeType.VertexShader)]
		VertexShaderWithBindingContext	vs;

		[ShaderDescriptor(basePS+"/SolidPSColor.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				ps;


		public PipelineState GetPipelineState (out GeometryBindingContext bindingContext) {
			// Taken from vs itself, so the layout handed back matches the vertex shader returned.
			bindingContext = vs.BindingContext;
			return PipelineState.VSPS(vs.VertexShader, ps);
		}
		

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref vs);
			SeldaVik.Core.Utilities.SafeDispose(ref ps);
		}
	}
}
