/*
 * Wraps a 3D fluid solver as a graph operator. When enabled, it sizes the grid, copies all tuning
 * parameters onto the solver and runs one Apply step using separate velocity, density and
 * temperature emit volumes. The solver is created once and kept for the node's lifetime, and its
 * four output textures are returned on every call.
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
	public class FluidSolver3 : IDisposable
	{
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private FluidSolver3d effect;

		public FluidSolver3(Direct3D11GraphicsDevice graphicsDevice)
		{
			if(graphicsDevice==null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}
			this.graphicsDevice = graphicsDevice;
			effect = new FluidSolver3d(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.generators.fluidssolver3d", "FluidSolver3d", "Direct3D11", SubCategory="Generators", Author="jdoe", Help="")]
		[Operator]
		[Content("Output", ContentAttributeType.Texture)]
		public void Apply(
			out Texture3dReadView density,
			out Texture3dReadView temperature,
			out Texture3dReadView velocity,
			out Texture3dReadView pressure,
			[Default(true)]
			bool enabled,
			[Default(false)]
			bool reset,
			[Default(64)]
			int outputWidth,
			[Default(64)]
			int outputHeight,
			[Default(64)]
			int outputDepth,
			[Default(false)]
			bool highResolution,
			Texture3dReadView emitVelocityTexture,
			Texture3dReadView emitTemperatureTexture,
			Texture3dReadView emitDensityTexture,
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
			if(enabled)
			{
				// Unlike the 2D node, sizing and reset happen only inside the enabled branch, so a
				// reset or size change is not passed to the solver while disabled.
				effect.SetSize(graphicsDevice.GraphicsContext, new Int3(outputWidth, outputHeight,outputDepth), highResolution, reset);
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
				// Emit volumes are passed in the order velocity, density, temperature, which
				// differs from their order in this method's parameter list.
				effect.Apply(graphicsDevice.GraphicsContext, doEmit, emitVelocityTexture, emitDensityTexture, emitTemperatureTexture);
			}
			// Outputs are read even when disabled, so downstream nodes keep receiving the solver's
			// current textures instead of default.
			density=effect.Density;
			temperature=effect.Temperature;
			velocity=effect.Velocity;
			pressure=effect.Pressure;
		}

		public void Dispose()
		{
			effect.Dispose();
		}
	}
}
