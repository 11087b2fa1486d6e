/*
 * Builds full-screen pipelines for viewing 1D textures as gradients or plots. Every getter pairs
 * the cached position-and-UV full-screen triangle vertex shader with one of four pixel shaders
 * from Texture1dGradientView.fx and Texture1dPlotView.fx. The constructor gets a
 * FullScreenTriangleShaders collection from the device's factory before any getter can run.
 * Dispose disposes the pixel shaders and returns that collection through Release.
 */
using System;
using SharpDX;
using SharpDX.DXGI;
using SD11 = SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Debug views 1d", SchaderCollectionStorage.PreferShared)]
	public sealed class ShadersDebugViews1d : System.IDisposable {
		const string	basePath = "/fx/debugviews/";

		Direct3D11GraphicsDevice		graphicsDevice;
		FullScreenTriangleShaders		triShaders;
		VertexShaderResource			fulltri;

		[ShaderDescriptor( basePath+"/Texture1dGradientView.fx", "PS", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		gradient1d;

		/// <summary>
		/// Declared with the PS_Red entry point and returned by GradientSingleChannel, while
		/// GradientMultiChannel uses the PS entry point.
		/// </summary>
		[ShaderDescriptor( basePath+"/Texture1dGradientView.fx", "PS_Red", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		gradient1dGray;

		[ShaderDescriptor( basePath+"/Texture1dPlotView.fx", "PS", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		plot1d;

		[ShaderDescriptor( basePath+"/Texture1dPlotView.fx", "PS_Array", ShaderByteCodeType.PixelShader )]
		PixelShaderResource		plot1dArray;
		

		public ShadersDebugViews1d (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice	= graphicsDevice;
			triShaders	= graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferIsolated);
			// Cached once so the getters read a field instead of going through triShaders; Dispose
			// does not dispose it, since it belongs to that collection.
			fulltri		= triShaders.VS_FullScreenTriangle_Position_UV;
		}

		public PipelineState GradientMultiChannel () {
			return PipelineState.VSPS( fulltri, gradient1d );
		}
		public PipelineState GradientSingleChannel () {
			return PipelineState.VSPS( fulltri, gradient1dGray );
		}
		
		public PipelineState Plot () {
			return PipelineState.VSPS( fulltri, plot1d );
		}
		public PipelineState PlotArray () {
			return PipelineState.VSPS( fulltri, plot1dArray );
		}
		

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref gradient1d);
			SeldaVik.Core.Utilities.SafeDispose(ref gradient1dGray);
			SeldaVik.Core.Utilities.SafeDispose(ref plot1d);
			SeldaVik.Core.Utilities.SafeDispose(ref plot1dArray);
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
		}
	}
}
