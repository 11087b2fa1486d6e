/*
 * Holds a device, the copy shader collection and a default constant buffer laid out as
 * ElementCount, SourceLocation and DestinationLocation. Copy1 binds a raw source read view at
 * compute slot 0, a raw destination write view at write slot 0 and the constant buffer at slot 0,
 * then unbinds the two views.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Compute shader based buffer copy helper
	/// </summary>
	public class GpuCopy
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private CopyShaders shaders;
		private DefaultConstantBuffer cbdata;

		[StructLayout(LayoutKind.Sequential)]
		private struct cbuffer
		{
			public uint ElementCount;
			public uint SourceLocation;
			public uint DestinationLocation;
		}

		public GpuCopy(Direct3D11GraphicsDevice graphicsDevice, CopyShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			cbdata = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer< cbuffer>();
		}


		/// <summary>
		/// Copy from A to B
		/// </summary>
		public void Copy1(Direct3D11GraphicsContext graphicsContext, RawBufferReadView source, RawBufferWriteView destination)
		{
			graphicsContext.ResourceBindings.AttachBufferReadView(source, 0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(destination, 0);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbdata, 0, ResourceBindingStageFlags.Compute);

			// The views are detached from the same slots they were attached to; the constant
			// buffer stays bound.
			graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
			graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
		}
	}
}
