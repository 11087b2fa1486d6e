/*
 * Wraps one compute dispatch that reads structured input buffers and writes a single output buffer
 * owned here. The constructor builds a binding table with input slots, one write slot and two
 * constant buffers, data then counts, plus any entries a caller's callback adds. Prepare must come
 * first: it reads the input counts, computes the dispatch count with SpreadUtilities.SpreadMax,
 * and recreates the output when that count changes. Apply then uploads the counts and, unless
 * IgnoreData is set, Data; it then binds the table, dispatches and unbinds.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Runs a compute shader over one or more structured buffers and writes into a single output buffer
	/// </summary>
	public class SingleOutputProcessor<T> : IDisposable where T : struct
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		private SingleBufferProcessorOptions options;
		private DynamicConstantBuffer dataBuffer;
		/// <summary>
		/// Holds 4 bytes for the dispatch count plus 4 per input, e.g. 12 bytes for two inputs.
		/// </summary>
		private DynamicConstantBuffer countBuffer;
		private ReadWriteStructuredBuffer outputBuffer;
		private ResourceBindingTable resourceTable;

		public T Data;

		private int[] countData;
		private int spreadMax;


		/// <summary>
		/// Returned by reference so that calls such as SetShaderResource change the table held
		/// here.
		/// </summary>
		public ref ResourceBindingTable ResourceTable => ref resourceTable;
		public ReadWriteStructuredBuffer Result => outputBuffer;


		public SingleOutputProcessor(Direct3D11GraphicsDevice graphicsDevice, SingleBufferProcessorOptions options, Action<ResourceBindingTableBuilder> additionalBindingsAction = null)
		{
			this.graphicsDevice = graphicsDevice;
			this.options = options;

			dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<T>();
			countBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(4 + options.InputCount * 4);
			countData = new int[options.InputCount + 1];

			var builder = new ResourceBindingTableBuilder()
				.AddShaderResourcesEntry(0, options.InputCount, ResourceBindingStageFlags.Compute)
				.AddComputeWriteEntry(0, 1)
				.AddConstantBufferEntry(0, 2, ResourceBindingStageFlags.Compute);

			// Runs before Build, so callers can append entries; ApplyCurve adds a sampler and a
			// texture slot this way.
			if (additionalBindingsAction != null)
			{
				additionalBindingsAction(builder);
			}

			resourceTable = builder.Build();
			resourceTable.SetConstantBuffer(0, 0, dataBuffer.NativePointer);
			resourceTable.SetConstantBuffer(0, 1, countBuffer.NativePointer);
		}


		public void Prepare(params StructuredBufferReadView[] readViews)
		{
			// Passing more views than InputCount would run past countData and throw
			// IndexOutOfRangeException.
			for (int i = 1; i < readViews.Length + 1; i++)
			{
				countData[i] = readViews[i - 1].ElementCount;
			}

			spreadMax = SpreadUtilities.SpreadMax(countData, 1, readViews.Length);
			countData[0] = spreadMax;

			// A count change disposes the old output, so a Result taken before this Prepare must
			// not be used after it.
			if (outputBuffer != null && outputBuffer.ReadView.ElementCount != spreadMax)
			{
				SafeDispose(ref outputBuffer);
			}

			if (outputBuffer == null)
			{
				using (var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(spreadMax, options.OutputStride))
				{
					outputBuffer = ReadWriteStructuredBuffer.FromBuffer(buffer, StructuredBufferWriteViewOption.Default);
				}
				resourceTable.SetWriteView(0, 0, outputBuffer.WriteView.View.NativePointer, 0);
			}
		}


		public void Apply(Direct3D11GraphicsContext graphicsContext)
		{
			// With one input only spreadMax is written; with several inputs the whole array is
			// uploaded, dispatch count first.
			if (options.InputCount > 1)
			{
				graphicsContext.WriteConstantBuffer<int>(countBuffer, countData);
			}
			else
			{
				graphicsContext.WriteConstantBuffer<int>(countBuffer, spreadMax);
			}

			if (!options.IgnoreData)
			{
				graphicsContext.WriteConstantBuffer<T>(dataBuffer, ref Data);
			}

			graphicsContext.ResourceBindings.AttachTable(ref resourceTable);
			graphicsContext.SetComputeState(options.ComputeShader);
			graphicsContext.DispatchX(spreadMax, options.GroupSize);
			graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
		}


		public void Dispose()
		{
			SafeDispose(ref dataBuffer);
			SafeDispose(ref countBuffer);
			SafeDispose(ref outputBuffer);
		}
	}
}
