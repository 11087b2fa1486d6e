/*
 * Maps one subresource of a 3D texture for CPU reading while the struct lives: construction maps
 * it and captures the pitches, DataStream exposes the mapped memory, and Dispose unmaps it.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    public struct Texture3dStreamReader : IDisposable
    {
        private readonly DeviceContext deviceContext;
        private readonly Texture3D texture;
        private readonly DataStream dataStream;
        private readonly int subResourceIndex;
        private bool isDisposed;
        public readonly int RowPitch;
        public readonly int SlicePitch;
        public DataStream DataStream
        {
            get
            {
                if (isDisposed)
                    throw new ObjectDisposedException("buffer reader");
                return dataStream;
            }
        }
        internal Texture3dStreamReader(
            DeviceContext deviceContext,
            Texture3D texture,
            int mipSlice,
            int arraySlice
        )
        {
            this.deviceContext = deviceContext;
            this.texture = texture;
            isDisposed = false;
            DataBox dataBox;
            // The index is mip + array × mipLevels; a 3D texture has one array slice, so
            // arraySlice 0 gives an index equal to mipSlice.
            subResourceIndex = texture.CalculateSubResourceIndex(mipSlice, arraySlice, out _);
            // MapMode.Read succeeds only on a texture created with CPU read access, such as a
            // staging texture.
            dataBox = this.deviceContext.MapSubresource(
                this.texture,
                subResourceIndex,
                MapMode.Read,
                MapFlags.None,
                out dataStream);
            // Pitches are in bytes and can exceed the packed row or slice size, so step rows by
            // RowPitch and depth slices by SlicePitch.
            RowPitch = dataBox.RowPitch;
            SlicePitch = dataBox.SlicePitch;
        }
        public void Dispose()
        {
            deviceContext.UnmapSubresource(texture, subResourceIndex);
            // isDisposed lives in this struct value, so a copy taken before Dispose still reports
            // not disposed.
            isDisposed = true;
        }
    }
}
