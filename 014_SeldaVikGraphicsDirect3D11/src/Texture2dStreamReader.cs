/*
 * Maps one texture subresource for CPU reading when constructed and unmaps it on Dispose, exposing
 * the data as a stream with its row pitch; DataStream throws after Dispose.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	public struct Texture2dStreamReader : IDisposable
	{
		private readonly DeviceContext deviceContext;
		private readonly Texture2D texture;
		private readonly DataStream dataStream;
		private readonly int subResourceIndex;
		private bool isDisposed;

		public readonly int RowPitch;
		public DataStream DataStream
		{
			get { 
				if(isDisposed)
				{
					throw new ObjectDisposedException("buffer reader"); 
				}

				return dataStream;
			}
		}

		internal Texture2dStreamReader(DeviceContext deviceContext, Texture2D texture, int mipSlice, int arraySlice)
		{
			this.deviceContext = deviceContext;
			this.texture = texture;
			isDisposed = false;
			// The index is mipSlice plus arraySlice times the mip count; for example, mip 1 of
			// slice 2 in a 10-mip texture gives 21.
			subResourceIndex = texture.CalculateSubResourceIndex(mipSlice, arraySlice, out int mipSize);

			DataBox box = this.deviceContext.MapSubresource(this.texture, subResourceIndex, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out dataStream);
			// RowPitch is the byte stride between rows and can exceed width times pixel size.
			RowPitch = box.RowPitch;
		}

		public void Dispose()
		{
			deviceContext.UnmapSubresource(texture, subResourceIndex);
			isDisposed = true;
		}
	}
}
