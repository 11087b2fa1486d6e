/*
 * Wraps a 2D fluid solver as a graph operator that advances the simulation each time it is
 * evaluated and outputs density, temperature, velocity and pressure textures. Each call first
 * sizes the solver. If enabled, it then copies every tuning parameter onto the solver and runs one
 * Apply step with the optional emit texture before reading the outputs back. The solver and its
 * shader set are built once in the constructor and kept across calls.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class FluidSolver2 : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private FluidSolver2d effect;

		public FluidSolver2(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			effect = new FluidSolver2d(graphicsDevice, new Fluid2dShaders(graphicsDevice));
		}

		[Metadata("flt.library.graphics.direct3d11.generators.fluidssolver2d", "FluidSolver2d", "Direct3D11", SubCategory="Generators", Author="jdoe", Help="")]
		[Operator]
		[Content("Output", ContentAttributeType.Texture)]
		public void Apply(
			out Texture2dReadView density,
			out Texture2dReadView temperature,
			out Texture2dReadView velocity,
			out Texture2dReadView pressure,
			[Default(true)]
			bool enabled,
			[Default(false)]
			bool reset,
			[Default(512)]
			int outputWidth,
			[Default(512)]
			int outputHeight,
			[Default(false)]
			bool highResolution,
			Texture2dReadView emitTexture,
			bool doEmit=true,
			int iterations=20,
			float timeStep=0.01f,
			float sigma=1,
			float kappa=0.05f,
			bool Buoyancy=true,
			float temperatureDissipation=0.99f,
			float densityDissipation=0.99f,
			float velocityDissipation=0.99f,
			float ambientTemperature=0)
		{
			// Sizing runs even when the node is disabled, so a resize or reset request is still
			// passed to the solver while the simulation is paused.
			effect.SetSize(graphicsDevice.GraphicsContext, new Size2(outputWidth, outputHeight), highResolution, reset);
			if(enabled)
			{
				effect.AmbientTemperature=ambientTemperature;
				effect.Buyoancy=Buoyancy;
				effect.DensityDissipation=densityDissipation;
				effect.GradientScale=1;
				effect.Iterations=iterations;
				effect.Kappa=kappa;
				effect.Sigma=sigma;
				effect.TemperatureDissipation=temperatureDissipation;
				effect.TimeStep=timeStep;
				effect.VelocityDissipation=velocityDissipation;
				effect.Apply(graphicsDevice.GraphicsContext, doEmit, emitTexture);
				density=effect.Density;
				temperature=effect.Temperature;
				velocity=effect.Velocity;
				pressure=effect.Pressure;
			}
			else
			{
				// When disabled, all four outputs are default rather than the solver's last
				// textures, so downstream nodes receive nothing.
				density=default;
				temperature=default;
				velocity=default;
				pressure=default;
			}
		}

		public void Dispose()
		{
			effect.Dispose();
		}
	}
}
