using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.CompilerServices;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Apply a curve on an array of buffers
	/// </summary>
	public class ApplyCurve : IDisposable
	{
		/// <summary>
		/// Constant data for the curve shader; only curveCount is shown and Apply always writes 1
		/// into it.
		/// </summary>
		public struct cbData
		{
			public int curveCount;
		}

		private Direct3D11GraphicsDevice graphicsDevice;
		private ApplyCurveShaders shaders;
		private SingleOutputProcessor<cbData> processor;
		private int textureBindingEntry;

		public ReadWriteStructuredBuffer Result
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => processor.Result;
		}


		/// <summary>
		/// Loads the curve shader collection from the device factory, so Dispose must hand it back
		/// to that same factory rather than dispose it directly.
		/// </summary>
		public ApplyCurve(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ApplyCurveShaders>();

			// Always uses the single-float shader variant, with one input buffer and one float per
			// output element.
			processor = new SingleOutputProcessor<cbData>(
				graphicsDevice,
				new SingleBufferProcessorOptions
				{
					ComputeShader = shaders.CS1D,
					GroupSize = 128,
					OutputStride = Utilities.SizeOf<float>(), // Result is a single float even it operates on float4 elements
					InputCount = 1
				},
				AddTableEntries
				);
		}

		/// <summary>
		/// Passed to the processor and run before its table is built, so the curve texture index is
		/// read from the builder's resource count at that moment.
		/// </summary>
		private void AddTableEntries(ResourceBindingTableBuilder builder)
		{
			textureBindingEntry = builder.ShaderResourceCount;
			builder.AddStaticSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Compute);
			builder.AddShaderResourcesEntry(1, 1, ResourceBindingStageFlags.Compute);
		}

		/// <summary>
		/// Apply curve buffer to a buffer
		/// </summary>
		/// <param name="readView">Data to process - will set element count at constant buffer 1 - count is used to determine thread index</param>
		/// <param name="textureView">Curve texture (will used as index/texture[i].x into array)</param>
		public void Apply(StructuredBufferReadView readView, Texture1dReadView textureView)
		{
			// Set before Prepare so the value is in Data when the queued Apply writes the constant
			// buffer.
			processor.Data.curveCount = 1;
			processor.Prepare(readView);
			// The texture slot is filled after Prepare and before enqueue; the deferred Apply
			// reads the table when it runs.
			processor.ResourceTable.SetShaderResource(textureBindingEntry, 0, textureView.View.NativePointer);

			graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("ApplyCurve", processor.Apply);
		}


		public void Dispose()
		{
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			SafeDispose(ref processor);
		}
	}
}
