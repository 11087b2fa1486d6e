/*
 * Gathers the shaders for one ocean simulation step: a compute shader that updates the wave
 * spectrum and two pixel shaders that write the displacement and gradient maps. The pixel shaders
 * are paired with the full-screen triangle vertex shader from a FullScreenTriangleShaders
 * collection, which the constructor obtains from the device's factory and Dispose hands back.
 */
using System;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Graphics.ShaderByteCodeType;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Ocean simulator", SchaderCollectionStorage.Default)]
	public class OceanSimulationShaders:IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		[ShaderDescriptor("/fx/algorithms//simulations/ocean/SimulateOceanCS.fx",
			"CS_UpdateSpectrum", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource updateSpectrum;

		[ShaderDescriptor("/fx/algorithms//simulations/ocean/SimulateOceanPS.fx",
			"PS_UpdateDisplacement", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource updateDisplacement;

		[ShaderDescriptor("/fx/algorithms//simulations/ocean/SimulateOceanPS.fx",
			"PS_GenerateGradientFolding", ShaderByteCodeType.PixelShader)]
		private PixelShaderResource generateGradient;

		public ComputeShaderResource UpdateSpectrum => updateSpectrum;
		/// <summary>
		/// Each access builds a new PipelineState from the shared vertex shader and the matching
		/// pixel shader.
		/// </summary>
		public PipelineState UpdateDisplacement => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, updateDisplacement);
		public PipelineState GenerateGradient => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, generateGradient);


		public OceanSimulationShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose()
		{
			// The triangle shaders are returned to the factory they came from rather than
			// disposed.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDispose(ref updateSpectrum);
			Utilities.SafeDispose(ref updateDisplacement);
			Utilities.SafeDispose(ref generateGradient);
		}
	}
}
