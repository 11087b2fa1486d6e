/*
 * Provides a shader collection with two compute shaders, from iqNoise2d.fx and iqNoise3d.fx, and
 * two processors. Each processor runs one of the shaders through a SingleOutputProcessor with one
 * input and one float of output per element. Callers set Data, call Apply with an input buffer,
 * then read Result. Apply sizes the output from the input's element count and enqueues the
 * dispatch on the device's command encoder. Data is uploaded only when that queued delegate runs,
 * so any change to Data made before then is the value used.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using System;
using System.Runtime.InteropServices;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{

	/// <summary>
	/// Access to iq noises compute shaders
	/// </summary>
	[ShaderCollection("Iq noise buffers", SchaderCollectionStorage.Default)]
	public class iqNoiseBufferShaders : IDisposable
	{
		[ShaderDescriptor("/fx/algorithms//buffers/processors/iqNoise2d.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs2d;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/iqNoise3d.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource cs3d;

		public ComputeShaderResource CS2D => cs2d;
		public ComputeShaderResource CS3D => cs3d;

		public void Dispose()
		{
			SafeDispose(ref cs2d);
			SafeDispose(ref cs3d);
		}
	}


	/// <summary>
	/// 2 dimensional iq noise buffer
	/// </summary>
	public class iqNoiseProcessor2d : IDisposable
	{
		/// <summary>
		/// Sequential layout keeps the field order: two Vector2 values, then five floats, 36 bytes
		/// in all.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct cbData
		{
			public Vector2 frequency;
			public Vector2 offset;
			public float power;
			public float strength;
			public float valueOffset;
			public float minValue;
			public float maxValue;
		}

		private Direct3D11GraphicsDevice graphicsDevice;
		private iqNoiseBufferShaders shaders;
		private SingleOutputProcessor<cbData> processor;


		/// <summary>
		/// Setter only; the value is copied into the processor's Data.
		/// </summary>
		public cbData Data
		{
			set => processor.Data = value;
		}
		public ReadWriteStructuredBuffer Result => processor.Result;


		public iqNoiseProcessor2d(Direct3D11GraphicsDevice graphicsDevice, iqNoiseBufferShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			processor = new SingleOutputProcessor<cbData>(
				graphicsDevice,
				new SingleBufferProcessorOptions
				{
					ComputeShader = this.shaders.CS2D,
					GroupSize = 128,
					OutputStride = Utilities.SizeOf<float>(), // Result is a single float even it operates on float4 elements
					InputCount = 1
				}
				);
		}

		public void Apply(StructuredBufferReadView readView)
		{
			processor.Prepare(readView);

			graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("iq Noise Buffer 2d", processor.Apply);
		}

		public void Dispose()
		{
			SafeDispose(ref processor);
		}
	}


	/// <summary>
	/// 3 dimensional iq noise buffer
	/// </summary>
	public class iqNoiseProcessor3d : IDisposable
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct cbData
		{
			public Vector3 frequency;
			/// <summary>
			/// Fills the fourth float after frequency so that offset starts a new 16-byte register,
			/// since HLSL constant packing keeps a float3 from crossing one; the struct totals 48
			/// bytes.
			/// </summary>
			private float dummy;
			public Vector3 offset;
			public float power;
			public float strength;
			public float valueOffset;
			public float minValue;
			public float maxValue;
		}

		private Direct3D11GraphicsDevice graphicsDevice;
		private iqNoiseBufferShaders shaders;
		private SingleOutputProcessor<cbData> processor;


		public cbData Data
		{
			set => processor.Data = value;
		}
		public ReadWriteStructuredBuffer Result => processor.Result;


		public iqNoiseProcessor3d(Direct3D11GraphicsDevice graphicsDevice, iqNoiseBufferShaders shaders)
		{
			this.graphicsDevice = graphicsDevice;
			this.shaders = shaders;

			// Same options as the 2D processor except for the CS3D shader.
			processor = new SingleOutputProcessor<cbData>(
				graphicsDevice,
				new SingleBufferProcessorOptions
				{
					ComputeShader = this.shaders.CS3D,
					GroupSize = 128,
					OutputStride = Utilities.SizeOf<float>(),
					InputCount = 1
				}
				);
		}


		public void Apply(StructuredBufferReadView readView)
		{
			processor.Prepare(readView);

			graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("iq Noise Buffer 3d", processor.Apply);
		}

		/// <summary>
		/// Only the processor and its output are disposed; the shader collection stays with its
		/// owner.
		/// </summary>
		public void Dispose()
		{
			SafeDispose(ref processor);
		}
	}
}
