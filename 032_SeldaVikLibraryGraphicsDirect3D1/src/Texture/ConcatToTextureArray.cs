/*
 * Copies a set of 2D textures into the slices of one texture array and returns a read view of it.
 * One variant takes params arguments and the other takes a spread. Each rebuild disposes the old
 * views, creates an array matching the first input, draws each input into its own slice with the
 * shared blit shader, and optionally builds mips. When disabled, the last array is returned
 * without redrawing.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D;

namespace SeldaVik.Library.Graphics.Direct3D11.Texture
{
	[ServiceImporter]
	public class ConcatToTextureArray: IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private BlitShaders blitShaders;
		/// <summary>
		/// These views all come from the current array and are replaced together: the per-slice
		/// targets used while drawing, the whole-array render view, and the read view handed out.
		/// </summary>
		private Texture2dRenderView[] slicesRenderViews;
		private Texture2dRenderView renderView;
		private Texture2dReadView readView;

		public ConcatToTextureArray(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));
			this.graphicsDevice = graphicsDevice;
			
			// The blit shaders are requested as shared storage and must be released through the
			// same factory in Dispose.
			blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
				() =>
				{
					return new BlitShaders(this.graphicsDevice);
				},
				SchaderCollectionStorage.PreferShared);
		}

		
		[Metadata("flt.library.collections.direct3d11.concattotexturearray", "ConcatTextureArray", "Direct3d11", SubCategory = "", HeaderKey = "LambdaProcessor")]
		[Operator(false)]
		public Texture2dReadView DoMerge([Default(true)]bool enabled,[Default(true)] bool useFirst, bool doMips, params Texture2dReadView[] input)
		{
			// A null first input returns null and leaves any earlier array untouched.
			if (input[0] == null)
			{
				return null;
			}
			// The array is rebuilt when enabled, and also once while disabled if nothing has been
			// built yet.
			if (enabled || readView == null)
			{
				DisposeViews();
				var first = input[0];

				// Every slice takes the first input's size and format, with one slice per input.
				// The render target object is disposed once its views are acquired.
				using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTargetArray(first.Size, input.Length, first.Format, doMips))
				{
					readView = renderTarget.AcquireReadView();
					renderView = renderTarget.AcquireRenderView();
					slicesRenderViews = renderTarget.GetIndividualSliceRenderViews();
				}


				var context = graphicsDevice.GraphicsContext;
				var localStateRef = blitShaders.BlitTexture();
				{
					// Pipeline, 2D solid state, empty input layout and linear clamped sampler are
					// set once for all slice draws.
					context.SetPipelineStateRef(ref localStateRef);

					context.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d));
					context.AttachNullLayout(PrimitiveTopology.TriangleList);
					context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
					for (int i = 0; i < input.Length; i++)
					{
						// Each slice becomes the sole render target while its input is bound to
						// pixel slot 0. Three vertices with no vertex buffer form one triangle.
						var fb = FrameBufferView.FromRenderViews(slicesRenderViews[i]);
						context.PushFrameBuffer(fb);
						context.ResourceBindings.AttachTextureReadView(input[i], 0, ResourceBindingStageFlags.Pixel);
						context.DrawPoints(3, 0);
						context.PopFrameBuffer();

					}

					context.PopState();
					// Unbinding slot 0 keeps the last input from staying attached to later passes.
					context.ResourceBindings.DetachResourceReadView(0,ResourceBindingStageFlags.Pixel);
					if (doMips)
					{
						// Mips are built only after every slice has been drawn.
						context.BuildMipChain(readView);
					}
				}
			}
			return readView;
		}

		[Metadata("flt.library.collections.direct3d11.concattotexturearrayspread"
					, "ConcatTextureArray", "Direct3d11", SubCategory = "Spread", HeaderKey = "LambdaProcessor")]
		[Operator(false)]
		public Texture2dReadView DoSpread( Spread<Texture2dReadView> input,[Default(true)] bool enabled,[Default(true)] bool useFirst, bool doMips)
		{
			if (input[0] == null)
			{
				return null;
			}
			if (enabled || readView == null)
			{
				DisposeViews();
				var first = input[0];

				using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTargetArray(first.Size, input.SliceCount, first.Format, doMips))
				{
					readView = renderTarget.AcquireReadView();
					renderView = renderTarget.AcquireRenderView();
					slicesRenderViews = renderTarget.GetIndividualSliceRenderViews();
				}


				var context = graphicsDevice.GraphicsContext;
				var localStateRef = blitShaders.BlitTexture();
				{
					context.SetPipelineStateRef(ref localStateRef);

					context.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d));
					context.AttachNullLayout(PrimitiveTopology.TriangleList);
					context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
					for (int i = 0; i < input.SliceCount; i++)
					{
						var fb = FrameBufferView.FromRenderViews(slicesRenderViews[i]);
						context.PushFrameBuffer(fb);
						context.ResourceBindings.AttachTextureReadView(input[i], 0, ResourceBindingStageFlags.Pixel);
						context.DrawPoints(3, 0);
						context.PopFrameBuffer();

					}

					context.PopState();
					context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
					if (doMips)
					{
						context.BuildMipChain(readView);
					}
				}
			}
			return readView;
		}

		public void Dispose()
		{

			graphicsDevice.ShaderCollectionFactory.Release(blitShaders);
			Utilities.SafeDisposeAll(slicesRenderViews);
			Utilities.SafeDispose(ref renderView);
			Utilities.SafeDispose(ref readView);
		}

		private void DisposeViews()
		{
			Utilities.SafeDisposeAll(slicesRenderViews);
			Utilities.SafeDispose(ref renderView);
			Utilities.SafeDispose(ref readView);
		}
	}
}
