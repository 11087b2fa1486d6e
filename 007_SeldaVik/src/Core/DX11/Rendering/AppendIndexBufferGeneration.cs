/*
 * Double buffer of Int4 append index buffers without a counter buffer or weight channels: Swap
 * exchanges which one is read and which is appended to, and Dispose releases both.
 */
namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11;
	using FeralTic.DX11.Resources;
	using SharpDX;
	using SharpDX.Direct3D11;
	using System;
	
	public class AppendIndexBufferGeneration:IIndexBufferDataStore,IDisposable
	{
		private DX11StructuredBuffer appendindexbuffer;
		private DX11StructuredBuffer readindexbuffer;
		public AppendIndexBufferGeneration(RenderDevice device, int maxindicescount)
		{
			this.appendindexbuffer = DX11StructuredBuffer.CreateAppend<Int4>(device, maxindicescount);
			this.readindexbuffer = DX11StructuredBuffer.CreateAppend<Int4>(device, maxindicescount);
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
		public void Swap()
		{
			// Only the references move; the contents of both buffers stay as they were.
			Utilities.Swap<DX11StructuredBuffer>(ref this.readindexbuffer, ref this.appendindexbuffer);
		}
		public void Dispose()
		{
			this.appendindexbuffer.Dispose();
			this.readindexbuffer.Dispose();
		}
	}
}
