/*
 * Builds full-screen blit pipelines: each getter passes a vertex shader from a
 * FullScreenTriangleShaders collection, plus one of the pixel shaders declared here, to
 * PipelineState.VSPS. The constructor gets that collection from the device's
 * ShaderCollectionFactory, and Dispose hands it back through Release, so Dispose must be called
 * once the pipelines are no longer used. GetDisplayPipeline picks among the getters based on a
 * texture format.
 */
using System;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SD11 = SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Blit Shaders", SchaderCollectionStorage.PreferIsolated)]
	public sealed class BlitShaders : System.IDisposable {
		const string baseVS = "/fx/base/VS/";
		const string baseGS = "/fx/base/GS/";
		const string basePS = "/fx/base/PS/";
		/// <summary>
		/// Kept so that Dispose can return fullScreenTriangleShaders to the same factory that
		/// created it.
		/// </summary>
		readonly Direct3D11GraphicsDevice graphicsDevice;

		FullScreenTriangleShaders		fullScreenTriangleShaders;

		/// <summary>
		/// Holds one pixel shader per ColorChannel value, declared through the CHANNEL macro range
		/// and indexed by the enum's integer value; like the other attributed fields, it is never
		/// assigned in this class.
		/// </summary>
		[ShaderDescriptor(basePS + "/TexturedPS_Channel.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("CHANNEL", typeof(ColorChannel))]
		PixelShaderResource[]			ps_textured_channel;

		[ShaderDescriptor(basePS + "/Textured.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				ps_textured_constant_multiply;

		[ShaderDescriptor(basePS + "/Textured.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				ps_textured;
		

		public BlitShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			// Requested as PreferIsolated, matching this class's own attribute; the returned
			// collection supplies the vertex shader for every pipeline this class builds.
			fullScreenTriangleShaders	= this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferIsolated);
		}

		public PipelineState	GetFullScreenTriangleTextureChannel(ColorChannel channel) {
			// The enum is cast straight to an index, so a channel whose integer value lies past
			// the end of ps_textured_channel throws IndexOutOfRangeException.
			return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV, ps_textured_channel[(int)channel]);
		}

		public PipelineState	Blit_Color_Multiply() {
			return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV, ps_textured_constant_multiply);
		}

		public PipelineState	GetDisplayPipeline (Format format, bool allowMultiplyConstant) {
			// Single-channel formats go to the red-channel shader whatever allowMultiplyConstant
			// says; for example, R16_Float gives the Red entry of ps_textured_channel, while
			// R8G8B8A8_UNorm gives Blit_Color_Multiply when the flag is true and BlitTexture when
			// it is false.
			switch (format) {
				case Format.R8_UNorm:
				case Format.R8_SNorm:
				case Format.R16_UNorm:
				case Format.R16_SNorm:
				case Format.R16_Float:
				case Format.R32_Float:
					// Each listed DXGI format stores its data only in the red channel, so sampling
					// red shows the whole value.
					return GetFullScreenTriangleTextureChannel(ColorChannel.Red);
			}

			if (allowMultiplyConstant) {
				return Blit_Color_Multiply();
			}

			return BlitTexture();
		}
		public PipelineState	BlitTexture() {
			return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV, ps_textured);
		}
		public PipelineState	BlitTextureTexTransform() {
			// Uses the same pixel shader as BlitTexture, but with the VS_Position_UV_Transform
			// vertex entry point instead of VS_Position_UV.
			return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_TransformUV, ps_textured);
		}
		/// <summary>
		/// The caller keeps ownership of pixelShader; Dispose frees only the shaders this class
		/// declares.
		/// </summary>
		public PipelineState	BlitTextureCustom (PixelShaderResource pixelShader) {
			return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV, pixelShader);
		}

		public PipelineState GetDisplayPipeline (Texture2dReadView readView, bool enableConstantMultiply) {
			// Checked first because readView.Format is read before any pipeline is chosen.
			if (readView == null) throw new System.ArgumentNullException("readView");
			return GetDisplayPipeline(readView.Format, enableConstantMultiply);
		}


		public void Dispose() {
			// The triangle collection came from the factory, so it goes back through Release
			// instead of being disposed here; every getter reads these fields, so calling one
			// after Dispose works on released resources.
			graphicsDevice.ShaderCollectionFactory.Release(fullScreenTriangleShaders);
			SeldaVik.Core.Utilities.SafeDisposeAll(ps_textured_channel);
			SeldaVik.Core.Utilities.SafeDispose(ref ps_textured_constant_multiply);
			SeldaVik.Core.Utilities.SafeDispose(ref ps_textured);
		}
	}
}
