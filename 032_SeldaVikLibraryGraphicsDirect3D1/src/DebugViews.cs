/*
 * Renders debug views of GPU textures into RGBA8 images: one slice of a 2D texture array, 2D and
 * 3D distance fields, and a slice of a 3D volume. The constructor creates one render command, one
 * dynamic constant buffer and a shader collection, and every view method reuses them. Each view
 * method fills the shared cbData, selects a pipeline state, sizes the output from the input, binds
 * the input at shader resource slot 0 and pushes the command to the device's command encoder. The
 * WriteData callback on the command copies cbData into the constant buffer, so each call
 * overwrites the settings left by the previous call.
 */
using System;
using System.Runtime.InteropServices;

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
	public class DebugViews : IDisposable
	{
		/// <summary>
		/// Explicit layout lets one 24-byte struct serve all views. arraySlice shares its four
		/// bytes with Scale.X, so setting one replaces the other. zSlice sits at offset 16 and
		/// referenceValue at offset 20.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private struct cbData
		{
			[FieldOffset(0)]
			public SharpDX.Vector4 Scale;

			[FieldOffset(0)]
			public int arraySlice;

			[FieldOffset(16)]
			public float zSlice;

			[FieldOffset(20)]
			public float referenceValue;
		}

		private Direct3D11GraphicsDevice graphicsDevice;
		private ShadersDebugViews shaders;
		private SinglePassRenderCommand renderCommand;

		/// <summary>
		/// Sized for cbData and bound to constant buffer slot 0 of the render command in the
		/// constructor.
		/// </summary>
		private DynamicConstantBuffer cbuffer;

		/// <summary>
		/// CPU-side copy of the shader parameters. The view methods write to it, and WriteData
		/// copies it into the GPU buffer.
		/// </summary>
		private cbData data;

		public DebugViews(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
			this.graphicsDevice = graphicsDevice;
			// PreferShared lets the collection be shared with other users of the same shader set,
			// so Dispose hands it back to the factory.
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ShadersDebugViews>(() => new ShadersDebugViews(graphicsDevice), SchaderCollectionStorage.PreferShared);

			cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

			// One texture, one constant buffer and one sampler, each at slot 0 of the pixel stage,
			// match the bindings every view shader uses.
			var bindingTableBuilder = new ResourceBindingTableBuilder()
					.AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
					.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel)
					.AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel)
				;

			renderCommand = new SinglePassRenderCommand(this.graphicsDevice, bindingTableBuilder, "DebugViews");

			renderCommand.ResourceTable.SetConstantBuffer(0, 0, cbuffer.NativePointer); ;
			// The sampler is bound once here with linear filtering and clamped addressing, and it
			// stays the same for every view.
			renderCommand.ResourceTable.SetSampler(0, 0, this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp) .NativePointer); ;

			// Without this callback the values set in cbData would never reach the GPU buffer.
			renderCommand.AddCallback(WriteData);
		}

		void WriteData(Direct3D11GraphicsContext graphicsContext)
		{
			graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.data);
		}

		/// <summary>
		/// Shows one slice of a 2D texture array, with the slice selected by sliceIndex through
		/// cbData.arraySlice.
		/// </summary>
		[MetadataAttribute("flt.library.graphics.direct3d11.compositing.viewarraySlice2d", "ViewArraySlice", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView ViewArraySlice2d(
			[Default(true)]bool enabled,
			Texture2dReadView input, int sliceIndex)
		{
			// Returns null without pushing a command when the view is disabled or has no input.
			if (!enabled) { return null; }
			if (input == null) { return null; }

			// Only arraySlice is written. Scale.Y to W, zSlice and referenceValue keep whatever
			// the previous view call left in them.
			this.data.arraySlice = sliceIndex;
			this.renderCommand.Name = "ViewArraySlice2d";
			this.renderCommand.SetPipelineState(shaders.GetArraySliceView());
			// The output has the same width and height as the input and uses the R8G8B8A8_UNorm
			// format.
			this.renderCommand.SetOutputProperties(input.Size, false, Format.R8G8B8A8_UNorm);
			this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;
			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

			// The read view belongs to the shared render command, so every view method on this
			// instance returns the output of the same command.
			return renderCommand.ReadView;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.compositing.viewsdf2d", "ViewDistanceField2d", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView ViewDistanceField2d(
			[Default(true)]bool enabled,
			Texture2dReadView input, float referenceValue = 0f, float scale = 1f)
		{
			if (!enabled) { return null; }
			if (input == null) { return null; }

			// A single scale fills all four components, so scale 2 gives (2, 2, 2, 2). This also
			// overwrites the bytes of arraySlice.
			this.data.Scale = new Vector4(scale);
			// A 2D field has no depth, so zSlice is reset to 0 and no value from an earlier 3D
			// call is left behind.
			this.data.zSlice = 0f;
			this.data.referenceValue = referenceValue;

			this.renderCommand.Name = "ViewDistanceFileField2d";
			this.renderCommand.SetPipelineState(shaders.GetSdf2dView());
			this.renderCommand.SetOutputProperties(input.Size, false, Format.R8G8B8A8_UNorm);

			this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;

			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);
			return renderCommand.ReadView;
		}

		/// <summary>
		/// Same as the 2D distance field view, but it samples a 3D texture at the depth given by
		/// slice.
		/// </summary>
		[MetadataAttribute("flt.library.graphics.direct3d11.compositing.viewsdf3d", "ViewDistanceField3d", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView ViewDistanceField3d(
			[Default(true)]bool enabled,
			Texture3dReadView input, float slice = 0f, float referenceValue = 0f, float scale = 1f)
		{
			if (!enabled) { return null; }
			if (input == null) { return null; }

			this.data.Scale = new Vector4(scale);
			this.data.zSlice = slice;
			this.data.referenceValue = referenceValue;

			this.renderCommand.Name = "ViewDistanceFileField3d";
			this.renderCommand.SetPipelineState(shaders.GetSdf3dView());
			// The output takes only the X and Y size of the volume. A 64x32x16 input gives a 64x32
			// image.
			this.renderCommand.SetOutputProperties(new SharpDX.Size2(input.Size.X, input.Size.Y), false, Format.R8G8B8A8_UNorm);
			this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;

			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);
			return renderCommand.ReadView;
		}

		/// <summary>
		/// Unlike the distance field views, scale is a full Vector4 here, and it is copied
		/// component by component into cbData.Scale.
		/// </summary>
		[MetadataAttribute("flt.library.graphics.direct3d11.compositing.viewvolume3d", "ViewVolumeSlice3d", "Direct3D11", SubCategory = "DebugViews", Author = "devauthor", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView ViewVolume3d(
			[Default(true)]bool enabled,
			Texture3dReadView input, float slice, [Default(1f)]Vector4 scale)
		{
			if (!enabled) { return null; }
			if (input == null) { return null; }

			this.data.Scale = scale;
			this.data.zSlice = slice;
			// referenceValue is unused by this view, so it is cleared to keep the last distance
			// field setting out of the buffer.
			this.data.referenceValue = 0f;

			this.renderCommand.Name = "ViewVolumeSlice3d";
			this.renderCommand.SetPipelineState(shaders.GeVolumeSliceView());
			this.renderCommand.SetOutputProperties(new SharpDX.Size2(input.Size.X, input.Size.Y), false, Format.R8G8B8A8_UNorm);
			this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer); ;

			graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);
			return renderCommand.ReadView;
		}

		public void Dispose()
		{
			// The shader collection is returned to the factory first, and then the command and the
			// constant buffer, which this instance owns, are disposed.
			this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

			renderCommand.Dispose();

			cbuffer.Dispose();
		}
	}
}
