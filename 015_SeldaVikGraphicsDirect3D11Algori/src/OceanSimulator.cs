/*
 * Animates an ocean surface on the GPU from a fixed initial spectrum and writes it to a
 * displacement map and a gradient map on each Step. The constructor builds h0 and omega with
 * OceanGenerator, allocates the spectrum and displacement buffers and the two render targets, and
 * fills the size constants once. Step updates the spectrum for the given time, runs the FFT into
 * the displacement buffer, draws the displacement map from that buffer and then draws the gradient
 * map from the displacement map. The steps run in that order because each stage reads the previous
 * one's output.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;
using SeldaVik.Core;
using Format = SharpDX.DXGI.Format;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	public class OceanSimulator : IDisposable
	{
		readonly Direct3D11GraphicsDevice graphicsDevice;
		FFT512x512 fftProcessor;
		OceanSimulationShaders oceanShaders;

		RenderTargetWithReadView displacementMap;
		RenderTargetWithReadView gradientMap;

		// resource
		StructuredBufferReadView bufferH0;
		StructuredBufferReadView bufferOmega;
		ReadWriteStructuredBuffer bufferHt;
		ReadWriteStructuredBuffer bufferDxyz;

		DynamicConstantBuffer sizeCbuffer;
		DynamicConstantBuffer frameCbuffer;

		cbSizeSettings sizeSettings;
		cbFrameSettings frameSettings;

		#region Init and release
		public OceanSimulator(OceanParameter oceanParams,
			Direct3D11GraphicsDevice graphicsDevice, OceanSimulationShaders oceanShaders, FFT512x512 fftProcessor)
		{
			this.graphicsDevice = graphicsDevice;
			this.fftProcessor = fftProcessor;
			this.oceanShaders = oceanShaders;

			// constant
			sizeCbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbSizeSettings>();
			frameCbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFrameSettings>();

			int hmap_dim = oceanParams.dmap_dim;
			int input_full_size = hmap_dim * hmap_dim;
			int output_full_size = hmap_dim * hmap_dim;

			// init rand
			var oceanGen = new OceanGenerator();
			// h0 and omega are built on the CPU with rows strided by dmap_dim + 4 and uploaded as
			// immutable buffers, so they do not change after construction.
			oceanGen.InitInitialBuffers(graphicsDevice, oceanParams, out bufferH0, out bufferOmega);

			// CS output
			using (var dxyz = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector2>(input_full_size * 3))
				bufferHt = ReadWriteStructuredBuffer.FromBuffer(dxyz);

			// Render target outout
			using (var dmap = graphicsDevice.ResourceFactory.CreateRenderTarget(
				new Size2(hmap_dim, hmap_dim), Format.R32G32B32A32_Float, false, MsaaSampleCount.One))
				displacementMap = RenderTargetWithReadView.FromRenderTarget(dmap, false);

			using (var dmap = graphicsDevice.ResourceFactory.CreateRenderTarget(
				new Size2(hmap_dim, hmap_dim), Format.R16G16B16A16_Float, false, MsaaSampleCount.One))
				gradientMap = RenderTargetWithReadView.FromRenderTarget(dmap, false);

			// displacement optimization.
			// calculated the distribution of 3 buffers.
			using (var dxyz = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector2>(output_full_size * 3))
				bufferDxyz = ReadWriteStructuredBuffer.FromBuffer(dxyz);

			// Init
			uint dmap_dim_ = (uint)oceanParams.dmap_dim;
			// InputWidth matches the dmap_dim + 4 row stride of h0 and omega, while output rows
			// are dmap_dim wide.
			uint input_width = dmap_dim_ + 4;
			uint output_width = dmap_dim_ + 0;
			uint output_height = dmap_dim_ + 0;
			// The displacement buffer holds three planes of dmap_dim squared Vector2 values; for
			// dmap_dim 512 the second plane starts at element 262144 and the third at 524288.
			uint dxaddroffset = dmap_dim_ * dmap_dim_;
			uint dyaddroffset = dmap_dim_ * dmap_dim_ * 2;
			sizeSettings = new cbSizeSettings()
			{
				Dimension = dmap_dim_,
				DxAddressOffset = dxaddroffset,
				DyAddressOffset = dyaddroffset,
				InputWidth = input_width,
				OutputWidth = output_width,
				OutputHeight = output_height,
			};


		}
		#endregion


		public Texture2dReadView Displacement => displacementMap.ReadView;
		public Texture2dReadView Gradient => gradientMap.ReadView;

		public void Step(Direct3D11GraphicsContext graphicsContext, float time, float choppyScale, float gridLength = 1f)
		{

			var fftScale = new Size2(512, 512);

			// Slot 0 holds the size constants and slot 1 the frame constants, bound to both the
			// compute and pixel stages so the spectrum pass and both pixel passes can read them.
			graphicsContext.ResourceBindings.AttachConstantBuffer(sizeCbuffer, 0, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachConstantBuffer(frameCbuffer, 1, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);
			frameSettings.Time = time;
			frameSettings.ChoppyScale = choppyScale;
			frameSettings.GridLength = 1.0f;
			graphicsContext.WriteConstantBuffer(frameCbuffer, ref frameSettings);
			graphicsContext.WriteConstantBuffer(sizeCbuffer, ref sizeSettings);

			// compute Ht spectrum
			graphicsContext.SetComputeState(oceanShaders.UpdateSpectrum);
			graphicsContext.ResourceBindings.AttachBufferReadView(bufferH0, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferReadView(bufferOmega, 1, ResourceBindingStageFlags.Compute);

			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(bufferHt.WriteView, 0, -1);
			// Covers a 512x512 grid with 16x16 thread groups.
			graphicsContext.DispatchXY(fftScale, new Size2(16, 16));

			// unbind
			graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
			// Ht is unbound as a UAV here so the FFT can take its read view as input.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);

			// fft execute
			fftProcessor.Perform(graphicsContext, bufferDxyz.WriteView, bufferDxyz.ReadView, bufferHt.ReadView);

			// update displacement map
			graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
			graphicsContext.PushFrameBuffer(displacementMap.FrameBuffer);
			graphicsContext.SetPipelineState(oceanShaders.UpdateDisplacement);
			graphicsContext.ResourceBindings.AttachBufferReadView(bufferDxyz.ReadView, 0, ResourceBindingStageFlags.Pixel);
			// Three vertices with no input layout draw one triangle that covers the whole target
			// through the full-screen triangle vertex shader.
			graphicsContext.DrawPoints(3, 0);
			graphicsContext.PopFrameBuffer();
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Pixel);

			// update gradient map
			graphicsContext.PushFrameBuffer(gradientMap.FrameBuffer);
			graphicsContext.SetPipelineState(oceanShaders.GenerateGradient);
			// Reads the displacement map written just above with point sampling; it was popped
			// from the frame buffer stack first so it is no longer a render target when bound as a
			// texture.
			graphicsContext.ResourceBindings.AttachTextureReadView(displacementMap.ReadView, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachSampler(
				graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp),
				0, ResourceBindingStageFlags.Pixel);
			graphicsContext.DrawPoints(3, 0);
			graphicsContext.PopFrameBuffer();
			// Detaching read slot 0 lets the displacement map be bound as a render target again on
			// the next Step.
			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Pixel);
		}

		#region Crap
		public void Dispose()
		{
			Utilities.SafeDispose(ref bufferH0);
			Utilities.SafeDispose(ref bufferOmega);
			Utilities.SafeDispose(ref bufferHt);
			Utilities.SafeDispose(ref bufferDxyz);
			Utilities.SafeDispose(ref gradientMap);
			Utilities.SafeDispose(ref displacementMap);
			Utilities.SafeDispose(ref sizeCbuffer);
			Utilities.SafeDispose(ref frameCbuffer);
		}
		#endregion

		#region Structure
		/// <summary>
		/// Time, ChoppyScale and GridLength take 12 bytes, which fits one 16-byte constant
		/// register.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct cbFrameSettings
		{
			public float Time;
			public float ChoppyScale;
			//--------------
			public float GridLength;
		}

		/// <summary>
		/// The first four uints fill one 16-byte register, so the address offsets start at byte 16,
		/// and the field order must match the shader.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct cbSizeSettings
		{
			public uint Dimension;  // Ho and D dimension
			public uint InputWidth;
			public uint OutputWidth;
			public uint OutputHeight;
			//----------------
			public uint DxAddressOffset;
			public uint DyAddressOffset;
		}
		#endregion
	}
}
