/*
 * Holds three vertex shaders, each an entry point of FullScreenTriangle.fx, and exposes them
 * through read-only properties so other collections can pair them with their own pixel shaders.
 * BlitShaders and both debug-view classes request this collection from the ShaderCollectionFactory
 * and return it through Release. Dispose disposes all three shaders.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Default Shaders", SchaderCollectionStorage.PreferIsolated)]
	public sealed class FullScreenTriangleShaders : System.IDisposable {

		const string baseVS = "/fx/base/VS/";

		[ShaderDescriptor(baseVS+"/FullScreenTriangle.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
		VertexShaderResource	fullScreenTriangle_Position_VS;

		[ShaderDescriptor(baseVS+"/FullScreenTriangle.fx", "VS_Position_UV", ShaderByteCodeType.VertexShader)]
		VertexShaderResource	fullScreenTriangle_PositionUV_VS;

		[ShaderDescriptor(baseVS+"/FullScreenTriangle.fx", "VS_Position_UV_Transform", ShaderByteCodeType.VertexShader)]
		VertexShaderResource	fullScreenTriangle_PositionUV_Transform_VS;


		/// <summary>
		/// Each property returns the field itself, so every caller shares the same shader object
		/// that this collection's Dispose later disposes.
		/// </summary>
		public VertexShaderResource VS_FullScreenTriangle_Position				=> fullScreenTriangle_Position_VS;
		public VertexShaderResource VS_FullScreenTriangle_Position_UV			=> fullScreenTriangle_PositionUV_VS;
		public VertexShaderResource VS_FullScreenTriangle_Position_TransformUV	=> fullScreenTriangle_PositionUV_Transform_VS;

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref fullScreenTriangle_Position_VS);
			SeldaVik.Core.Utilities.SafeDispose(ref fullScreenTriangle_PositionUV_VS);
			SeldaVik.Core.Utilities.SafeDispose(ref fullScreenTriangle_PositionUV_Transform_VS);
		}
	}
}
