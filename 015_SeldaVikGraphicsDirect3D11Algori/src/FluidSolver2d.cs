/*
 * Runs a 2D grid fluid simulation on the GPU, keeping velocity, temperature, density and pressure
 * as float render targets that are each paired so one pass reads the current texture and writes
 * the other. SetSize must run before Apply, because it creates and clears the textures that Apply
 * uses. Apply runs one simulation step as a fixed chain of pixel-shader passes: advection,
 * optional buoyancy, optional emission, divergence, Jacobi pressure iterations, then gradient
 * subtraction. Fluid2dShaders supplies those passes as pipeline states, each pairing the
 * full-screen-triangle vertex shader with one pixel shader.
 */
using SharpDX;
using System;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Owns the simulation textures and the constant buffer, but not the shaders passed in or the
	/// render states fetched from the device.
	/// </summary>
	public class FluidSolver2d : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;

		// Texture slots used by the pixel shaders.
		const int VelocityTextureSlot			= 0;
		const int DensityTextureSlot			= 1;
		const int TemperatureTextureSlot		= 2;
		const int PressureTextureSlot			= 3;
		const int DivergenceTextureSlot			= 4;
		const int SourceTextureSlot				= 5;

		/// <summary>
		/// Passed in by the caller and not disposed in Dispose.
		/// </summary>
		Fluid2dShaders						shaders;
		/// <summary>
		/// One constant buffer shared by every pass; Apply rewrites it before each advection
		/// because only Dissipation changes between them.
		/// </summary>
		DynamicConstantBuffer				dataBuffer;
		/// <summary>
		/// Used only for the emit pass, so emitted values are added onto the current fields instead
		/// of replacing them.
		/// </summary>
		RenderState							additive;
		RenderState							standard;

		/// <summary>
		/// After every pass and swap, each "1" field holds the latest result and each "2" field is
		/// the scratch target for the next pass.
		/// </summary>
		RenderTargetWithReadView			velocity1;
		RenderTargetWithReadView			velocity2;
		RenderTargetWithReadView			temperature1;
		RenderTargetWithReadView			temperature2;
		RenderTargetWithReadView			density1;
		RenderTargetWithReadView			density2;
		RenderTargetWithReadView			pressure1;
		RenderTargetWithReadView			pressure2;
		RenderTargetWithReadView			divergence;

		/// <summary>
		/// These return whichever texture is current, which changes after each Apply, so callers
		/// should fetch them again after stepping.
		/// </summary>
		public Texture2dReadView Velocity => velocity1.ReadView;
		public Texture2dReadView Temperature => temperature1.ReadView;
		public Texture2dReadView Density => density1.ReadView;
		public Texture2dReadView Pressure => pressure1.ReadView;

		public bool Buyoancy					{ get; set; }

		public float TimeStep					{ get; set; }
		public float Sigma						{ get; set; }
		public float Kappa						{ get; set; }
		public int Iterations					{ get; set; }

		/// <summary>
		/// Public fields folded into the constant buffer in Apply; GradientScale is multiplied by
		/// 1.125 / cellsize rather than used directly.
		/// </summary>
		public float GradientScale				= 1.0f;
		public float InverseBeta				= 0.25f;
		public float TemperatureDissipation		= 0.99f;
		public float VelocityDissipation		= 0.99f;
		public float DensityDissipation			= 0.9999f;
		public float AmbientTemperature			= 0.0f;

		/// <summary>
		/// Never changes here; Apply derives three constants from it, so changing it rescales the
		/// gradient, Jacobi and divergence terms together.
		/// </summary>
		float cellsize							= 1.25f;

		// Hlsl shader constant buffer.
		[StructLayout(LayoutKind.Sequential)]
		struct cbData
		{
			/// <summary>
			/// Sequential layout keeps the field order fixed, so this order must match the HLSL
			/// buffer; nine floats make 36 bytes.
			/// </summary>
			public float					TimeStep;
			public float					Dissipation;

			public float					Sigma;
			public float					Kappa;
			public float					AmbientTemperature;

			public float					GradientScale;
			public float					Alpha;
			public float					InverseBeta;
			public float					HalfInverseCellSize;
		}

		cbData data;


		public FluidSolver2d(Direct3D11GraphicsDevice graphicsDevice, Fluid2dShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			standard = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
			additive = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll);

			dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
		}

		/// <summary>
		/// Picks 32-bit or 16-bit float formats: two channels for velocity, one for the scalar
		/// fields and four for divergence.
		/// </summary>
		public void SetSize(Direct3D11GraphicsContext graphicsContext, Size2 size, bool highResolution, bool reset)
		{
			var signedFormat = highResolution ? Format.R32_Float : Format.R16_Float;
			var stdFormat = highResolution ? Format.R32G32_Float : Format.R16G16_Float;
			var divFormat = highResolution ? Format.R32G32B32A32_Float : Format.R16G16B16A16_Float;

			// If size changed, release what we have.
			if (velocity1 != null && velocity1.RenderView.Size != size)
			{
				SeldaVik.Core.Utilities.SafeDispose(ref temperature1);
				SeldaVik.Core.Utilities.SafeDispose(ref temperature2);
				SeldaVik.Core.Utilities.SafeDispose(ref density1);
				SeldaVik.Core.Utilities.SafeDispose(ref density2);
				SeldaVik.Core.Utilities.SafeDispose(ref velocity1);
				SeldaVik.Core.Utilities.SafeDispose(ref velocity2);
				SeldaVik.Core.Utilities.SafeDispose(ref pressure1);
				SeldaVik.Core.Utilities.SafeDispose(ref pressure2);
				SeldaVik.Core.Utilities.SafeDispose(ref divergence);

				reset = true;
			}

			// Runs on the first call or after the size-change block has disposed and nulled the
			// targets.
			if (velocity1 == null)
			{
				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, stdFormat, false, MsaaSampleCount.One, false))
					velocity1 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, stdFormat, false, MsaaSampleCount.One, false))
					velocity2 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, signedFormat, false, MsaaSampleCount.One, false))
					temperature1 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, signedFormat, false, MsaaSampleCount.One, false))
					temperature2 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, signedFormat, false, MsaaSampleCount.One, false))
					density1 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, signedFormat, false, MsaaSampleCount.One, false))
					density2 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, signedFormat, false, MsaaSampleCount.One, false))
					pressure1 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, signedFormat, false, MsaaSampleCount.One, false))
					pressure2 = RenderTargetWithReadView.FromRenderTarget(target, false);

				using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(size, divFormat, false, MsaaSampleCount.One, false))
					divergence = RenderTargetWithReadView.FromRenderTarget(target, false);
			}

			// Clearing to black zeroes every field; a size change forces this so fresh targets
			// start from rest.
			if (reset)
			{
				graphicsContext.ClearRenderTarget(temperature1.RenderView, Color4.Black);
				graphicsContext.ClearRenderTarget(temperature2.RenderView, Color4.Black);

				graphicsContext.ClearRenderTarget(density1.RenderView, Color4.Black);
				graphicsContext.ClearRenderTarget(density2.RenderView, Color4.Black);

				graphicsContext.ClearRenderTarget(velocity1.RenderView, Color4.Black);
				graphicsContext.ClearRenderTarget(velocity2.RenderView, Color4.Black);

				graphicsContext.ClearRenderTarget(pressure1.RenderView, Color4.Black);
				graphicsContext.ClearRenderTarget(pressure2.RenderView, Color4.Black);

				graphicsContext.ClearRenderTarget(divergence.RenderView, Color4.Black);
			}
		}

		void AttachVelocity(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(velocity1.ReadView, VelocityTextureSlot, ResourceBindingStageFlags.Pixel);
		}

		void AttachPressure(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(pressure1.ReadView, PressureTextureSlot, ResourceBindingStageFlags.Pixel);
		}

		void AttachDensity(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(density1.ReadView, DensityTextureSlot, ResourceBindingStageFlags.Pixel);
		}

		void AttachDivergence(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(divergence.ReadView, DivergenceTextureSlot, ResourceBindingStageFlags.Pixel);
		}

		void AttachTemperature(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.ResourceBindings.AttachTextureReadView(temperature1.ReadView, TemperatureTextureSlot, ResourceBindingStageFlags.Pixel);
		}

		/// <summary>
		/// Runs one time step; velocity and temperature must be set up by SetSize first, and
		/// emitTexture is read only when doEmit is true.
		/// </summary>
		public void Apply(Direct3D11GraphicsContext graphicsContext, bool doEmit, Texture2dReadView emitTexture)
		{
			var d3Context = (DeviceContext)graphicsContext;

			// Setup data.
			data.TimeStep = TimeStep;
			data.Sigma = Sigma;
			data.Kappa = Kappa;
			data.AmbientTemperature = AmbientTemperature;
			// With cellsize 1.25 and GradientScale 1, this gives 1.125 / 1.25 = 0.9; Alpha is
			// -1.5625 and HalfInverseCellSize is 0.4.
			data.GradientScale = 1.125f / cellsize * GradientScale;
			data.Alpha = -(cellsize) * (cellsize);
			data.InverseBeta = InverseBeta;
			data.HalfInverseCellSize = 0.5f / cellsize;

			// Use one attachment for all.
			graphicsContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

			// Set vertex shader, use no vertex buffer and pixel shader.
			graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
			// Pushed here and popped at the end of Apply, so every pass except emission runs with
			// the solid 2D state.
			graphicsContext.PushState(standard);

			// Advect.
			graphicsContext.SetViewport(new ViewportF(0, 0, velocity2.ReadView.Size.Width, velocity2.ReadView.Size.Height));
			// The same advect shader moves whatever sits in the source slot along the velocity
			// field, so velocity is bound both as the field and as the source.
			graphicsContext.SetPipelineState(shaders.Advect());
			d3Context.OutputMerger.SetRenderTargets(null, velocity2.RenderView);

			// Advect velocity.
			data.Dissipation = VelocityDissipation;
			graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
			AttachVelocity(graphicsContext);
			graphicsContext.ResourceBindings.AttachTextureReadView(velocity1.ReadView, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
			// Three vertices with no vertex buffer, for the full-screen-triangle vertex shader, so
			// each pass covers the whole viewport.
			graphicsContext.DrawPoints(3, 0);
			// After the swap, velocity1 is the advected field, so temperature and density below
			// are carried by the new velocity.
			SharpDX.Utilities.Swap(ref velocity1, ref velocity2);

			// Advect temperature.
			d3Context.OutputMerger.SetRenderTargets(null, temperature2.RenderView);
			data.Dissipation = TemperatureDissipation;
			graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
			AttachVelocity(graphicsContext);
			graphicsContext.ResourceBindings.AttachTextureReadView(temperature1.ReadView, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
			graphicsContext.DrawPoints(3, 0);
			SharpDX.Utilities.Swap(ref temperature1, ref temperature2);

			// Advect density.
			d3Context.OutputMerger.SetRenderTargets(null, density2.RenderView);
			data.Dissipation = DensityDissipation;
			graphicsContext.WriteConstantBuffer(dataBuffer, ref data);
			AttachVelocity(graphicsContext);
			graphicsContext.ResourceBindings.AttachTextureReadView(density1.ReadView, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
			graphicsContext.DrawPoints(3, 0);
			SharpDX.Utilities.Swap(ref density1, ref density2);

			// Apply buyancy to velocity field.
			if (Buyoancy == true)
			{
				graphicsContext.SetPipelineState(shaders.Buoyancy());
				d3Context.OutputMerger.SetRenderTargets(null, velocity2.RenderView);
				AttachVelocity(graphicsContext);
				AttachDensity(graphicsContext);
				AttachTemperature(graphicsContext);
				graphicsContext.DrawPoints(3, 0);

				SharpDX.Utilities.Swap(ref velocity1, ref velocity2);
				// Unbinds slots 0 to 2 (velocity, density, temperature) so none of them stays
				// bound as input when later passes use it as an output.
				graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
			}


			// Emit density and temperature.
			if (doEmit == true)
			{
				// Writes into the current "1" textures in one pass with three render targets, so
				// no swap follows; the emit texture's contents are added onto temperature, density
				// and velocity.
				d3Context.OutputMerger.SetRenderTargets(null, new RenderTargetView[] { temperature1.RenderView, density1.RenderView, velocity1.RenderView });
				graphicsContext.PushState(additive);
				graphicsContext.SetPipelineState(shaders.EmitPacked());
				graphicsContext.ResourceBindings.AttachTextureReadView(emitTexture, SourceTextureSlot, ResourceBindingStageFlags.Pixel);
				graphicsContext.DrawPoints(3, 0);
				// Restores the standard state pushed at the start of Apply.
				graphicsContext.PopState();
			}

			d3Context.ClearRenderTargetsAndDepthStencil();

			// Apply current divergece field.
			graphicsContext.SetPipelineState(shaders.Divergence());

			d3Context.OutputMerger.SetRenderTargets(null, divergence.RenderView);
			AttachVelocity(graphicsContext);
			graphicsContext.DrawPoints(3, 0);

			// Perform pressure diffusion.
			graphicsContext.SetPipelineState(shaders.Jacobi());
			graphicsContext.ClearRenderTarget(pressure1.RenderView, Color4.Black);

			d3Context.OutputMerger.SetRenderTargets(null, pressure2.RenderView);
			// Divergence stays bound in its slot through every iteration; only the pressure slot
			// changes.
			AttachDivergence(graphicsContext);

			// Each iteration reads pressure1, writes pressure2 and swaps, so the result ends up in
			// pressure1. With Iterations 2, pass one refines the zero field and pass two refines
			// that; with 0, no pass runs and the gradient step sees zero pressure.
			for (int i = 0; i < Iterations; i++)
			{
				d3Context.OutputMerger.SetRenderTargets(null, pressure2.RenderView);
				AttachPressure(graphicsContext);
				graphicsContext.DrawPoints(3, 0);
				SharpDX.Utilities.Swap(ref pressure1, ref pressure2);
				// Unbinds the pressure just read, because after the swap it becomes the next
				// iteration's render target.
				graphicsContext.ResourceBindings.DetachResourceReadViews(PressureTextureSlot, 1, ResourceBindingStageFlags.Pixel);
			}

			// Apply pressure to velocity.
			graphicsContext.SetPipelineState(shaders.SubtractGradient());
			d3Context.OutputMerger.SetRenderTargets(null, velocity2.RenderView);
			AttachVelocity(graphicsContext);
			AttachPressure(graphicsContext);
			graphicsContext.DrawPoints(3, 0);
			SharpDX.Utilities.Swap(ref velocity1, ref velocity2);

			graphicsContext.PopState();
			graphicsContext.ApplyCurrentFrameBuffer();
			// Unbinds all six texture slots so the solver's textures are no longer bound as shader
			// inputs after Apply returns.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Pixel);
		}

		/// <summary>
		/// Releases the constant buffer and all nine targets; the shaders and render states are
		/// left to their owners.
		/// </summary>
		public void Dispose()
		{
			// Release data.
			SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
			SeldaVik.Core.Utilities.SafeDispose(ref temperature1);
			SeldaVik.Core.Utilities.SafeDispose(ref temperature2);
			SeldaVik.Core.Utilities.SafeDispose(ref density1);
			SeldaVik.Core.Utilities.SafeDispose(ref density2);
			SeldaVik.Core.Utilities.SafeDispose(ref velocity1);
			SeldaVik.Core.Utilities.SafeDispose(ref velocity2);
			SeldaVik.Core.Utilities.SafeDispose(ref pressure1);
			SeldaVik.Core.Utilities.SafeDispose(ref pressure2);
			SeldaVik.Core.Utilities.SafeDispose(ref divergence);
		}
	}

	/// <summary>
	/// Groups the fluid pixel shaders, each tagged with its effect file and entry point, and builds
	/// pipeline states from them on request.
	/// </summary>
	[ShaderCollectionAttribute("Fluid solver 2d", SchaderCollectionStorage.PreferShared)]
	public class Fluid2dShaders : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;

		// Shader collection has to implement IDisposable and hold shaders.
		FullScreenTriangleShaders		triShaders;
		VertexShaderResource			fulltri;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Advect", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				advect;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Buoyancy", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				buoyancy;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_SubtractGradient", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				gradient;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Jacobi", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				jacobi;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Divergence", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				divergrence;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Emit_SOA", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				emitsoa;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid2d.fx", "PS_Emit_Packed", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				emitpacked;

		/// <summary>
		/// Each call builds a new pipeline state that pairs the shared full-screen-triangle vertex
		/// shader with one pixel shader.
		/// </summary>
		public PipelineState Advect() => PipelineState.VSPS(fulltri, advect);
		public PipelineState Buoyancy() => PipelineState.VSPS(fulltri, buoyancy);
		public PipelineState SubtractGradient() => PipelineState.VSPS(fulltri, gradient);
		public PipelineState Jacobi() => PipelineState.VSPS(fulltri, jacobi);
		public PipelineState Divergence() => PipelineState.VSPS(fulltri, divergrence);
		public PipelineState EmitSOA() => PipelineState.VSPS(fulltri, emitsoa);
		public PipelineState EmitPacked() => PipelineState.VSPS(fulltri, emitpacked);


		/// <summary>
		/// The triangle vertex shader is taken from a shared collection so every fluid pass uses
		/// the same vertex stage.
		/// </summary>
		public Fluid2dShaders(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;

			triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
			fulltri = triShaders.VS_FullScreenTriangle_Position_UV;
		}

		public void Dispose()
		{
			// The triangle collection came from the factory, so it is handed back there rather
			// than disposed, while the pixel shaders are disposed directly.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			SeldaVik.Core.Utilities.SafeDispose(ref advect);
			SeldaVik.Core.Utilities.SafeDispose(ref buoyancy);
			SeldaVik.Core.Utilities.SafeDispose(ref gradient);
			SeldaVik.Core.Utilities.SafeDispose(ref jacobi);
			SeldaVik.Core.Utilities.SafeDispose(ref divergrence);
			SeldaVik.Core.Utilities.SafeDispose(ref emitsoa);
			SeldaVik.Core.Utilities.SafeDispose(ref emitpacked);
		}
	}
}
