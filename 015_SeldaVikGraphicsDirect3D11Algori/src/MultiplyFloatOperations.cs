/*
 * Declares a shader collection of add, subtract and multiply compute shaders from
 * floatBasicOperations.fx, and a wrapper that runs the multiply shader over two structured buffers
 * through a SingleOutputProcessor. Apply records the input element counts and sizes the output. It
 * then enqueues the processor's Apply on the device's command encoder, so the dispatch happens
 * when that delegate runs rather than inside Apply.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Basic float operations - add, subtract, multiply - can operate on 1/2/4d values
	/// </summary>
	[ShaderCollection("Compute basic float operations", SchaderCollectionStorage.Default)]
	public class SimpleFloatOpsShaders : IDisposable
	{
		[ShaderDescriptor("/fx/algorithms//buffers/processors/floatBasicOperations.fx", "CS_Add", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource add;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/floatBasicOperations.fx", "CS_Subtract", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource subtract;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/floatBasicOperations.fx", "CS_Multiply", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource multiply;

		public ComputeShaderResource Add => add;
		public ComputeShaderResource Subtract => subtract;
		public ComputeShaderResource Multiply => multiply;


		public void Dispose()
		{
			SafeDispose(ref add);
			SafeDispose(ref subtract);
			SafeDispose(ref multiply);
		}
	}

	/// <summary>
	/// Multiply
	/// </summary>
	public class MultiplyFloatOperations : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private SimpleFloatOpsShaders shaders;
		/// <summary>
		/// Its int data is never uploaded, because IgnoreData is set below.
		/// </summary>
		private SingleOutputProcessor<int> processor;


		public ReadWriteStructuredBuffer Result => processor.Result;


		public MultiplyFloatOperations(Direct3D11GraphicsDevice graphicsDevice, SimpleFloatOpsShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			// With InputCount 2, the count buffer holds three ints: the dispatch count, then each
			// input's element count.
			processor = new SingleOutputProcessor<int>(
				graphicsDevice,
				new SingleBufferProcessorOptions
				{
					ComputeShader = this.shaders.Multiply,
					GroupSize = 128,
					OutputStride = Utilities.SizeOf<float>(), // Result is a single float even it operates on float4 elements
					InputCount = 2,
					IgnoreData = true
				}
				);
		}


		/// <summary>
		/// Result may point to a new buffer afterwards if the inputs' counts change, since Prepare
		/// replaces an output of the wrong size.
		/// </summary>
		public void Apply(StructuredBufferReadView readView1, StructuredBufferReadView readView2)
		{
			processor.Prepare(readView1, readView2);

			graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Multiply float buffer", processor.Apply);
		}


		/// <summary>
		/// The shader collection passed in is not released here.
		/// </summary>
		public void Dispose()
		{
			SafeDispose(ref processor);
		}
	}
}
