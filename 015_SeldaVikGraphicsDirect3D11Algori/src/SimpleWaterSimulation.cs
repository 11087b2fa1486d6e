/*
 * Runs an iterative water simulation on the GPU with three R32_Float render targets used as a
 * ring: each iteration draws a new state from the two earlier ones and an emitter texture, then
 * rotates the array. SetSize allocates the targets, Reset clears them, Apply runs the iterations
 * and Result exposes the newest state.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;
using System;
using SeldaVik.Core;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class SimpleWaterSimulation:IDisposable
    {
		Direct3D11GraphicsDevice graphicsDevice;
		SimpleWaterSimulationShaders shaders;

		/// <summary>
		/// Starts at zero, so SetSize with a zero size on a new instance allocates nothing.
		/// </summary>
		SharpDX.Size2 currentSize = SharpDX.Size2.Zero;
		/// <summary>
		/// resources[0] is the write target; 1 and 2 hold the two earlier steps, and 1 is the
		/// result.
		/// </summary>
		RenderTargetWithReadView[] resources = new RenderTargetWithReadView[3];

		DynamicConstantBuffer cbSettings;


		public SimpleWaterSimulation(Direct3D11GraphicsDevice graphicsDevice, SimpleWaterSimulationShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;
			cbSettings = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
		}

		public void SetSize(Size2 size)
		{
			if (size != currentSize)
			{
				// The old targets are disposed before the new ones are created, so their contents
				// are lost.
				Utilities.SafeDisposeAll(resources);
				currentSize = size;
				for (int i = 0; i < 3; ++i)
				{
					using (var rt = graphicsDevice.ResourceFactory.CreateRenderTarget(size, Format.R32_Float, false, MsaaSampleCount.One))
						resources[i] = RenderTargetWithReadView.FromRenderTarget(rt, false);
				}
			}
		}

		public void Reset(Direct3D11GraphicsContext graphicsContext)
		{
			// Clearing all three targets gives the ring a flat starting history.
			for (int i = 0; i < 3; ++i)
				graphicsContext.ClearRenderTarget(resources[i].RenderView, Color4.Black);
		}

		public Texture2dReadView Result => resources[1].ReadView;

		public void Apply(Direct3D11GraphicsContext graphicsContext, Texture2dReadView emitterTexture, int iterationCount, float attack=0.1f, float decay=0.95f, float minimumLevel=0, float height=0)
		{
			bool useEmitter = true;

			Vector4 config = new Vector4(attack, decay, minimumLevel, height);
			graphicsContext.WriteConstantBuffer(cbSettings, ref config);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachTextureReadView(emitterTexture, 0, ResourceBindingStageFlags.Pixel);
			graphicsContext.ResourceBindings.AttachSampler(
				graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
				0, ResourceBindingStageFlags.Pixel);
			graphicsContext.SetPipelineState(shaders.Pipeline(useEmitter));
			graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);


			// With iterationCount 0 nothing is drawn and Result is unchanged, though the settings
			// are still uploaded and bound.
			for (int i = 0; i < iterationCount; ++i)
			{
				graphicsContext.PushFrameBuffer(resources[0].FrameBuffer);
				graphicsContext.ResourceBindings.AttachTextureReadView(resources[1].ReadView, 1, ResourceBindingStageFlags.Pixel);
				graphicsContext.ResourceBindings.AttachTextureReadView(resources[2].ReadView, 2, ResourceBindingStageFlags.Pixel);
				graphicsContext.DrawPoints(3, 0);
				graphicsContext.PopFrameBuffer();

				// Slots 1 and 2 must be unbound before Shift, because the next write target, the
				// old resources[2], is still bound at read slot 2.
				graphicsContext.ResourceBindings.DetachResourceReadViews(1, 2, ResourceBindingStageFlags.Pixel);

				Shift();
			}

			graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
		}

		/// <summary>
		/// Rotates [A, B, C] into [C, A, B]: the state just written becomes resources[1], the
		/// result; the previous one moves to 2, and the oldest becomes the next write target.
		/// </summary>
		void Shift()
		{
			var save1 = resources[0];
			var save2 = resources[1];
			var save3 = resources[2];

			resources[2] = save2;
			resources[1] = save1;
			resources[0] = save3;
		}

		public void Dispose()
		{
			Utilities.SafeDisposeAll(resources);
			Utilities.SafeDispose(ref cbSettings);
		}
	}
}
