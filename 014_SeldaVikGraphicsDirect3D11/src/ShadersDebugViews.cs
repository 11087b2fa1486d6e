/*
 * Builds full-screen debug-view pipelines: each getter pairs the position-and-UV full-screen
 * triangle vertex shader with one pixel shader from /fx/debugviews. The views cover array slices,
 * 2D and 3D distance fields, volume slices and two stencil views. The constructor fetches a
 * FullScreenTriangleShaders collection from the device's factory and caches its vertex shader in
 * fulltri. Dispose disposes the six pixel shaders and then returns the collection through Release.
 */
using System;
using SharpDX;
using SharpDX.DXGI;
using SD11 = SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Debug views", SchaderCollectionStorage.PreferShared)]
	public sealed class ShadersDebugViews : System.IDisposable {
		const string	basePath = "/fx/debugviews/";

		/// <summary>
		/// Kept so that Dispose can return triShaders to the factory that created it.
		/// </summary>
		Direct3D11GraphicsDevice		graphicsDevice;
		FullScreenTriangleShaders		triShaders;
		/// <summary>
		/// Read once in the constructor, so the getters never touch triShaders again; it belongs to
		/// that collection, so Dispose leaves it to Release instead of disposing it.
		/// </summary>
		VertexShaderResource			fulltri;

		[ShaderDescriptor( basePath+"/ArraySliceView.fx", "PS", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		viewSlice2d;

		[ShaderDescriptor( basePath+"/DistanceFieldView.fx", "PS_2D", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		viewSdf2d;

		[ShaderDescriptor( basePath+"/DistanceFieldView.fx", "PS_3D", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		viewSdf3d;

		[ShaderDescriptor( basePath+"/VolumeSliceView.fx", "PS_3D", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		viewVolumeSlice3d;

		/// <summary>
		/// This and stencil_hasflag are two entry points of the same StencilView.fx file, returned
		/// by GetStencilEqual and GetStencilHasFlag.
		/// </summary>
		[ShaderDescriptor( basePath+"/StencilView.fx", "PS_Equal", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		stencil_equal;

		[ShaderDescriptor( basePath+"/StencilView.fx", "PS_HasFlag", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		stencil_hasflag;
		

		public ShadersDebugViews (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice	= graphicsDevice;
			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferIsolated);
			fulltri = triShaders.VS_FullScreenTriangle_Position_UV;
		}

		public PipelineState GetArraySliceView () {
			return PipelineState.VSPS( fulltri, viewSlice2d );
		}
		public PipelineState GetSdf2dView () {
			return PipelineState.VSPS( fulltri, viewSdf2d );
		}
		public PipelineState GetSdf3dView () {
			return PipelineState.VSPS( fulltri, viewSdf3d );
		}
		public PipelineState GeVolumeSliceView () {
			return PipelineState.VSPS( fulltri, viewVolumeSlice3d );
		}

		public PipelineState GetStencilEqual () {
			return PipelineState.VSPS( fulltri, stencil_equal );
		}
		public PipelineState GetStencilHasFlag () {
			return PipelineState.VSPS( fulltri, stencil_hasflag );
		}
		

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref viewSlice2d);
			SeldaVik.Core.Utilities.SafeDispose(ref viewSdf2d);
			SeldaVik.Core.Utilities.SafeDispose(ref viewSdf3d);
			SeldaVik.Core.Utilities.SafeDispose(ref viewVolumeSlice3d);
			SeldaVik.Core.Utilities.SafeDispose(ref stencil_equal);
			SeldaVik.Core.Utilities.SafeDispose(ref stencil_hasflag);
			// Released last, after the pixel shaders; fulltri still refers into this collection,
			// so no getter should run after Dispose.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
		}
	}
}
