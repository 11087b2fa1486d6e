/*
 * Renders a stencil check of a texture into an RGBA8 image. It works like the debug views, with
 * one render command, one constant buffer and a shared shader collection reused on every call.
 * Here the constant buffer holds only a single uint reference value. WriteData copies that value
 * to the GPU when the command runs. Stencil chooses between a has-flag shader and an equality
 * shader before it pushes the command.
 */
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class StencilViews : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private ShadersDebugViews shaders;
		private SinglePassRenderCommand renderCommand;

		private DynamicConstantBuffer cbuffer;

		/// <summary>
		/// The reference value passed to the shader. It is a plain uint, so the constant buffer is
		/// sized for exactly one uint.
		/// </summary>
		private uint data;

		public StencilViews(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ShadersDebugViews>(() => new ShadersDebugViews(graphicsDevice), SchaderCollectionStorage.PreferShared);

			// The buffer is created for uint so its layout matches the data field that WriteData
			// copies.
			cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<uint>();

			var bindingTableBuilder = new ResourceBindingTableBuilder()
					.AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
					.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel)
					.AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel)
				;

			renderCommand = new SinglePassRenderCommand(this.graphicsDevice, bindingTableBuilder, "StencilViews");

			// The constant buffer and the linear-clamp sampler are bound once at slot 0. Each call
			// then rebinds only the input texture.
			renderCommand.ResourceTable.SetConstantBuffer(0, 0, cbuffer.NativePointer); ;
			renderCommand.ResourceTable.SetSampler(0, 0, this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp) .NativePointer); ;

			// Without this callback the reference value set in Stencil would never reach the GPU
			// buffer.
			renderCommand.AddCallback(WriteData);
		}

		void WriteData(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.data);
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.compositing.stencilcheck", "ViewStencil", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Stencil(
			[Default(true)]bool enabled,
			Texture2dReadView input, uint referenceValue, bool checkBit)
		{
			if (!enabled) { return null; }
			if (input == null) { return null; }

			// The value replaces the previous one whole, so no setting carries over from an
			// earlier call.
			this.data = referenceValue;
			this.renderCommand.Name = "StencilCheck";
			// checkBit selects the has-flag shader. Otherwise the equality shader compares against
			// referenceValue.
			if (checkBit)
			{
				this.renderCommand.SetPipelineState(shaders.GetStencilHasFlag());
			}
			else
			{
				this.renderCommand.SetPipelineState(shaders.GetStencilEqual());
			}

			// The output matches the input's width and height and uses the R8G8B8A8_UNorm format.
			this.renderCommand.SetOutputProperties(input.Size, false, Format.R8G8B8A8_UNorm);
			this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;

			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);
			return renderCommand.ReadView;
		}

		public void Dispose()
		{
			// The shared shader collection goes back to the factory, and then the command and
			// buffer owned by this instance are disposed.
			this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

			renderCommand.Dispose();

			cbuffer.Dispose();
		}
	}
}
