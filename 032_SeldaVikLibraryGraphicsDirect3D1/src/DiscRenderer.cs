/*
 * Two render-layer operators draw discs as one-point patches, reading each disc's data from a
 * structured buffer of DiscDescriptor records. DiscRenderer rebuilds its disc list on each This
 * call by invoking every appender delegate against its own DiscAppender. It keeps a GPU buffer
 * sized to maxElements, and its Apply uploads the collected records and draws one point per disc.
 * DiscRendererBuffer instead draws from a buffer view supplied by the caller and owns only its
 * shader collection. In both classes, This only stores inputs and returns a command, so Apply
 * later works from whatever the last This call left in the fields.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{

	[ServiceImporter()]
	public class DiscRenderer : IDisposable
	{

		public DiscRenderer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));
			this.graphicsDevice = graphicsDevice;

			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DiscShaders>();
		}

		Direct3D11GraphicsDevice graphicsDevice;
		DiscShaders shaders;

		bool enabled;
		bool enableClipping;

		// input data
		StructuredBufferReadView colorBufferView = null;
		/// <summary>
		/// Its array length is what later calls compare against maxElements; on the first call the
		/// null dataBuffer still causes it to be replaced by one of the requested size.
		/// </summary>
		DiscAppender discAppender = new DiscAppender(65536);
		DynamicStructuredBuffer dataBuffer = null;
		StructuredBufferReadView dataBufferView = null;

		IReadOnlyList<Spread<DiscAppenderDelegate>> appenders;

		[Metadata("flt.library.graphics.direct3d11.layers.discrenderer", "DiscRenderer", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
		[Operator(false)]
		public RenderLayerItem This(
			[DefaultAttribute(true)] bool enabled,
			[DefaultAttribute(false)] bool enableClipping,
			[DefaultAttribute(65536)] int maxElements,
			StructuredBufferReadView colorBufferView,
			[DataCollector] IReadOnlyList<Spread<DiscAppenderDelegate>> discAppenders)
		{
			this.enabled = enabled;
			this.enableClipping = enableClipping;

			if (discAppender != null)
			{
				// A change in maxElements, for example from 65536 to 1024, releases the old buffer
				// and view so that a buffer, view and appender of the new size are made together
				// below; an equal size keeps them.
				if (discAppender.discs.InternalArray.Length != maxElements)
				{
					Utilities.SafeDispose(ref this.dataBuffer);
					Utilities.SafeDispose(ref this.dataBufferView);
				}
			}

			if (dataBuffer == null)
			{
				// The appender and the GPU buffer are created with the same capacity here, so the
				// appender's array length matches what the buffer was sized for.
				discAppender = new DiscAppender(maxElements);
				dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<DiscDescriptor>(maxElements);
				dataBufferView = dataBuffer.AcquireReadView();
			}

			appenders = discAppenders;

			this.colorBufferView = colorBufferView;

			if (discAppenders != null)
			{
				// Clearing first makes each call rebuild the disc list, skipping null spreads and
				// null delegates; when discAppenders itself is null the list is left as it was,
				// and Apply draws the previous discs again.
				discAppender.discs.Clear();
				// append discs
				for (int i = 0; i < discAppenders.Count; i++)
					for (int j = 0; discAppenders[i] != null && j < discAppenders[i].SliceCount; j++)
						discAppenders[i][j]?.Invoke(this.discAppender);
			}

			return RenderLayerItem.Command("Disc Renderer", Apply);
		}

		void Apply(RenderLayerContext layerContext)
		{
			if (enabled)
			{
				Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

				Matrix worldMatrix = Matrix.Identity;
				layerContext.SetWorldMatrix(graphicsContext, ref worldMatrix);

				// No vertex layout is bound: each disc is one control point of a one-point patch,
				// and the shaders get its data from the structured buffer bound at slot 0 rather
				// than from vertex attributes.
				graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);
				// Only the Count filled records are uploaded, not the whole array.
				graphicsContext.WriteStructuredBuffer(dataBuffer, discAppender.discs.InternalArray, discAppender.discs.Count);

				DiscShaders.ShaderSelectionOptions SShader = new DiscShaders.ShaderSelectionOptions() { EnableClipping = enableClipping };

				graphicsContext.SetPipelineState(shaders.GetPipeline(ref SShader));

				// Slot 0 is visible to every stage, while the color buffer in slot 1 is bound only
				// for the domain stage.
				graphicsContext.ResourceBindings.AttachBufferReadView(dataBufferView, 0, ResourceBindingStageFlags.AllPipeline);
				graphicsContext.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Domain);
				// One point per collected disc; with zero discs the draw covers no points.
				graphicsContext.DrawPoints(discAppender.discs.Count, 0);
				// Only slot 1 is detached afterwards; the data view stays bound at slot 0.
				graphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Domain);
			}
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref this.dataBuffer);
			Utilities.SafeDispose(ref this.dataBufferView);
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}

	[ServiceImporter()]
	public class DiscRendererBuffer : IDisposable
	{

		public DiscRendererBuffer(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));
			this.graphicsDevice = graphicsDevice;

			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DiscShaders>();
		}

		Direct3D11GraphicsDevice graphicsDevice;
		DiscShaders shaders;

		bool enabled;
		bool enableClipping;
		bool colorIDasRGBA;

		// input data
		StructuredBufferReadView colorBufferView = null;

		int count;
		StructuredBufferReadView bufferReadView = null;

		[Metadata("flt.library.graphics.direct3d11.layers.discrendererbuffer", "DiscBufferRenderer", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
		[Operator(false)]
		public RenderLayerItem This(
			[DefaultAttribute(true)] bool enabled,
			[DefaultAttribute(false)] bool enableClipping,
			[DefaultAttribute(false)] bool colorIDasRGBA,
			[DefaultAttribute(65536)] int maxElements,
			StructuredBufferReadView dataBufferView,
			StructuredBufferReadView colorBufferView)
		{
			this.enabled = enabled;
			this.enableClipping = enableClipping;
			this.colorIDasRGBA = colorIDasRGBA;
			// The point count comes from maxElements, not from the contents of dataBufferView, so
			// it should match the number of records that view holds.
			this.count = maxElements;

			this.bufferReadView = dataBufferView;

			this.colorBufferView = colorBufferView;

			return RenderLayerItem.Command("Disc Renderer Buffer", Apply);
		}

		void Apply(RenderLayerContext layerContext)
		{
			if (enabled)
			{
				Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

				Matrix worldMatrix = Matrix.Identity;
				layerContext.SetWorldMatrix(graphicsContext, ref worldMatrix);

				graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);

				DiscShaders.ShaderSelectionOptions SShader = new DiscShaders.ShaderSelectionOptions() { EnableClipping = enableClipping };

				// With colorIDasRGBA set, the RGBA pipeline is chosen and no color buffer is bound
				// at slot 1; otherwise colors come from colorBufferView in the domain stage.
				if (colorIDasRGBA)
                {
					graphicsContext.SetPipelineState(shaders.GetPipelineRGBA(ref SShader));
				}
                else
                {
					graphicsContext.SetPipelineState(shaders.GetPipeline(ref SShader));
					graphicsContext.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Domain);
				}

				graphicsContext.ResourceBindings.AttachBufferReadView(bufferReadView, 0, ResourceBindingStageFlags.AllPipeline);
				

				graphicsContext.DrawPoints(count, 0);
				// This detach runs in both branches, even when nothing was bound at slot 1.
				graphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Domain);
			}
		}

		/// <summary>
		/// Only the shader collection is released; both buffer views come from the caller and are
		/// not disposed here.
		/// </summary>
		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
	}
}
