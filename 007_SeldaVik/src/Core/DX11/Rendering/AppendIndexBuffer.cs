/*
 * Keeps two append buffers of Int4 faces that trade roles on Swap, so a pass can consume the read
 * buffer while appending to the write buffer. A small raw buffer receives the write buffer's
 * hidden append count, for shaders and for building indirect arguments. Per-face float weight
 * channels are created on demand, each sized to the same face capacity. Calling CopyCounter before
 * Swap makes the stored count belong to the buffer just written.
 */
namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11;
	using FeralTic.DX11.Resources;
	using SharpDX;
	using SharpDX.Direct3D11;
	using System;
	using System.Collections.Generic;
	
	public class AppendIndexBuffer:IIndexBufferDataStore, IDisposable
	{
		private DX11StructuredBuffer appendindexbuffer;
		private DX11StructuredBuffer readindexbuffer;
		private DX11RawBuffer indexcountbuffer;
		private RenderDevice device;
		private int maxindicescount;
		private List<DX11StructuredBuffer> weightbuffers = new List<DX11StructuredBuffer>();
		public AppendIndexBuffer(RenderDevice device, int maxindicescount)
		{
			this.device = device;
			this.maxindicescount = maxindicescount;
			this.appendindexbuffer = DX11StructuredBuffer.CreateAppend<Int4>(device, maxindicescount);
			this.readindexbuffer = DX11StructuredBuffer.CreateAppend<Int4>(device, maxindicescount);
			// Sixteen bytes, four uints; CopyCounter writes only the first, at offset 0.
			this.indexcountbuffer = DX11RawBuffer.CreateWriteable(device, 
				sizeof(uint) * 4, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });
		}
		public DX11StructuredBuffer IndexReadBuffer
		{
			get{
				return readindexbuffer;
			}
		}
		public DX11StructuredBuffer IndexWriteBuffer
		{
			get{
				return appendindexbuffer;
			}
		}
		public DX11RawBuffer IndexCountBuffer
		{
			get { return this.indexcountbuffer; }
		}
		public int WeightBufferCount
		{
			get { return this.weightbuffers.Count; }
		}
		/// <summary>
		/// One float a face (an Int4 element of the index buffers). A channel is made the first
		/// time it (or a higher one) is asked for, so channels 0 to channel exist afterwards.
		/// </summary>
		public DX11StructuredBuffer GetWeightBuffer(int channel)
		{
			while (this.weightbuffers.Count <= channel)
			{
				this.weightbuffers.Add(DX11StructuredBuffer.CreateWriteable<float>(device, maxindicescount, eDxBufferMode.Default));
			}
			return this.weightbuffers[channel];
		}
		public void Swap()
		{
			// Only references are exchanged, so no GPU data moves; the buffer just appended to
			// becomes the one read next.
			Utilities.Swap<DX11StructuredBuffer>(ref this.readindexbuffer, ref this.appendindexbuffer);
		}
		public void CopyCounter(RenderContext context)
		{
			// Takes the count from the current write buffer, so after a Swap it reports the other
			// buffer than before.
			context.Context.CopyStructureCount(this.indexcountbuffer.Buffer, 0, this.appendindexbuffer.UnorderedView);
		}
		public void BindAppendConsume(EffectInstance shader)
		{
			shader.SetBySemantic("INDEXCOUNTERBUFFER",this.indexcountbuffer.ShaderView);
			// The read buffer is bound for reading and the other for appending, so one shader pass
			// can filter faces from one into the other.
			shader.SetBySemantic("INDEXBUFFER",this.readindexbuffer.ShaderView);
			shader.SetBySemantic("RWAPPENDINDEXBUFFER",this.appendindexbuffer.UnorderedView,0);
		}
		public void Dispose()
		{
			this.appendindexbuffer.Dispose();
			this.readindexbuffer.Dispose();
			this.indexcountbuffer.Dispose();
			// All channels made so far are released, and clearing the list makes WeightBufferCount
			// return 0.
			foreach (var weightbuffer in this.weightbuffers)
			{
				weightbuffer.Dispose();
			}
			this.weightbuffers.Clear();
		}
	}
}
