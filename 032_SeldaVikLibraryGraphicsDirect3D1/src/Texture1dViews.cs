/*
 * Turns a 1D texture into a 2D image for inspection: a gradient strip, a line plot, or a plot of
 * one indexed entry. All three views share one render command, one Vector4 constant buffer and a
 * shader collection. The gradient uses the Vector4 as a color scale, and the plots use X as scale,
 * Y as offset and Z as index. The sampler is baked into the binding table as a static sampler, so
 * only the constant buffer and the input texture are ever bound. WriteData copies the Vector4 to
 * the GPU when the command runs.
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
	public class Texture1dViews : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private ShadersDebugViews1d shaders;
		private SinglePassRenderCommand renderCommand;

		private DynamicConstantBuffer cbuffer;

		/// <summary>
		/// The meaning of each component depends on the view: RGBA color scale for the gradient,
		/// and scale, offset and index in X, Y and Z for the plots.
		/// </summary>
		private SharpDX.Vector4 data;

		public Texture1dViews(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ShadersDebugViews1d>(() => new ShadersDebugViews1d(graphicsDevice), SchaderCollectionStorage.PreferShared);

			cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();

			var bindingTableBuilder = new ResourceBindingTableBuilder()
					.AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
					.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel)
					.AddStaticSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel)
				;

			renderCommand = new SinglePassRenderCommand(graphicsDevice, bindingTableBuilder, "Texture1dViews");

			renderCommand.ResourceTable.SetConstantBuffer(0, 0, cbuffer.NativePointer); ;
			renderCommand.AddCallback(WriteData);
		}

		void WriteData(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.data);
		}

		/// <summary>
		/// This overload takes a Color4 scale. The plot overload with the same name takes a float
		/// scale and offset instead.
		/// </summary>
		[MetadataAttribute("flt.library.graphics.direct3d11.debug.viewgradient1d", "Gradient1d", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture1dReadView input, bool useCustomWidth, [Default(128)]int width, [Default(32)]int height, [Default(new float[] {1f,1f,1f,1f })]SharpDX.Color4 colorScale)
		{
			if (!enabled) { return null; }
			if (input == null) { return null; }

			// The texel format of the input selects between the single-channel and multi-channel
			// gradient shaders.
			var format = input.View.Description.Format;

			// The width comes from the input unless useCustomWidth is set. The height always comes
			// from the parameter, so a 256-wide input with height 32 gives a 256x32 image.
			renderCommand.SetOutputProperties(new SharpDX.Size2(useCustomWidth ? width : input.Width,height),false);
			renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;

			// The conversion maps RGBA onto XYZW and overwrites all four components, including any
			// index left by the array plot.
			data = (Vector4)colorScale;
			// R32_Float, R8_UNorm and R16_UNorm use the single-channel shader. Every other format,
			// including two-channel ones, falls to the multi-channel shader.
			switch(format)
			{
				case Format.R32_Float:
				case Format.R8_UNorm:
				case Format.R16_UNorm:
					renderCommand.SetPipelineState(shaders.GradientSingleChannel());
					break;
				default :
					renderCommand.SetPipelineState(shaders.GradientMultiChannel());
					break;
			}


			renderCommand.Name = "Gradient1d";
			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

			return renderCommand.ReadView;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.debug.viewplot1d", "Plot1d", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Apply(
			[Default(true)]bool enabled,
			Texture1dReadView input, bool useCustomWidth, [Default(128)]int width, [Default(32)]int height, float scale=1f, float offset=0f)
		{
			if (!enabled) { return null; }
			if (input == null) { return null; }

			var format = input.View.Description.Format;

			// Only X and Y are set, so Z and W keep values from the previous call on this
			// instance.
			this.data.X = scale;
			this.data.Y = offset;

			this.renderCommand.SetOutputProperties(new SharpDX.Size2(useCustomWidth ? width : input.Width, height), false);
			this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;
			// The plot views clear to black. The gradient view never sets ClearColor, so it keeps
			// whatever value is already on the command.
			this.renderCommand.ClearColor = Color4.Black;
			this.renderCommand.SetPipelineState(shaders.Plot());
			this.renderCommand.Name = "Plot1d";
			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

			return renderCommand.ReadView;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.debug.viewplot1darray", "Plot1dArray", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView ApplyPlotArray(
			[Default(true)]bool enabled,
			Texture1dReadView input, bool useCustomWidth, [Default(128)]int width, [Default(32)]int height, int index = 0, float scale = 1f, float offset = 0f)
		{
			if (!enabled) { return null; }
			if (input == null) { return null; }

			var format = input.View.Description.Format;

			this.data.X = scale;
			this.data.Y = offset;
			// The index is stored as a float in Z, so an index of 3 reaches the shader as 3.0.
			this.data.Z = index;

			this.renderCommand.SetOutputProperties(new SharpDX.Size2(useCustomWidth ? width : input.Width, height), false);
			this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;
			this.renderCommand.ClearColor = Color4.Black;
			this.renderCommand.SetPipelineState(shaders.PlotArray());
			this.renderCommand.Name = "Plot1dArray";
			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

			return renderCommand.ReadView;
		}

		public void Dispose()
		{
			// The shared shader collection is released through the factory, and then the command
			// and buffer owned here are disposed.
			this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

			renderCommand.Dispose();

			cbuffer.Dispose();
		}
	}
}
