/*
 * Supplies the water simulation pipeline by pairing the full-screen triangle vertex shader with
 * one of the pixel shader variants in ps. The ps field is tagged with the effect file and the
 * ENABLE_EMITTER macro.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX.Direct3D11;
using System;
using static SeldaVik.Core.Graphics.ShaderByteCodeType;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Water simulator", SchaderCollectionStorage.Default)]
	public class SimpleWaterSimulationShaders :IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;

		[ShaderDescriptor(
		  "/fx/algorithms//simulations/WaterSimulation.fx",
		  "PS", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("ENABLE_EMITTER", ShaderBoolMacro.Mode.Define)]
		private PixelShaderResource[] ps;

		public PipelineState Pipeline(bool enableEmitter)
		{
			// true selects ps[1] and false selects ps[0], so ps must hold at least two entries.
			int index=enableEmitter?1:0;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}


		public SimpleWaterSimulationShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			// Obtained from the device's factory and handed back in Dispose.
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(ps);
		}
	}
}
