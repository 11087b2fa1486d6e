// Stand-in for FeralTic's ResourcePool (the FeralTic DX11 layer, see README.md): render targets,
// depth buffers and buffers of a device lent out and given back, so that a free one of the same
// kind is lent again rather than made anew.
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.DXGI;

namespace FeralTic.DX11
{
    public class ResourcePool : IDisposable
    {
        private readonly DxDevice device;
        private readonly List<IEntry> entries = new List<IEntry>();

        /// <summary>What the pool needs of an entry of any kind.</summary>
        internal interface IEntry
        {
            object Element { get; }

            void UnLock();
        }

        public ResourcePool(DxDevice device)
        {
            this.device = device;
        }

        public ResourcePoolEntry<DX11RenderTarget2D> LockRenderTarget(int width, int height, Format format, bool generateMipMaps = false, int mipLevels = 1)
        {
            return LockRenderTarget(width, height, format, new SampleDescription(1, 0), generateMipMaps, mipLevels);
        }

        public ResourcePoolEntry<DX11RenderTarget2D> LockRenderTarget(int width, int height, Format format, SampleDescription sampleDescription, bool generateMipMaps, int mipLevels)
        {
            return Lock("rt " + width + " " + height + " " + format + " " + sampleDescription.Count + " " + sampleDescription.Quality + " " + generateMipMaps + " " + mipLevels,
                () => new DX11RenderTarget2D(device, width, height, sampleDescription, format, generateMipMaps, mipLevels));
        }

        public ResourcePoolEntry<DX11DepthStencil> LockDepth(int width, int height, SampleDescription sampleDescription, eDepthFormat format)
        {
            return Lock("depth " + width + " " + height + " " + sampleDescription.Count + " " + sampleDescription.Quality + " " + format,
                () => new DX11DepthStencil(device, width, height, sampleDescription, format));
        }

        public ResourcePoolEntry<DX11StructuredBuffer> LockStructuredBuffer<T>(int elementCount, eDxBufferMode mode = eDxBufferMode.Default) where T : struct
        {
            return LockStructuredBuffer(Utilities.SizeOf<T>(), elementCount, mode);
        }

        public ResourcePoolEntry<DX11StructuredBuffer> LockStructuredBuffer(int stride, int elementCount, eDxBufferMode mode = eDxBufferMode.Default)
        {
            return Lock("sb " + stride + " " + elementCount + " " + mode,
                () => DX11StructuredBuffer.CreateWriteable(device, elementCount, stride, mode));
        }

        public ResourcePoolEntry<DX11VertexBuffer> LockVertexBuffer(int verticesCount, int vertexSize, eVertexBufferWriteMode mode)
        {
            return Lock("vb " + verticesCount + " " + vertexSize + " " + mode,
                () => DX11VertexBuffer.CreateWriteable(device, verticesCount, vertexSize, mode));
        }

        /// <summary>Unlocks the entry lending this resource; a resource not from the pool is left alone.</summary>
        public void Unlock(object resource)
        {
            foreach (var entry in entries)
            {
                if (ReferenceEquals(entry.Element, resource))
                {
                    entry.UnLock();
                    return;
                }
            }
        }

        public void Dispose()
        {
            foreach (var entry in entries)
                ((IDisposable)entry.Element).Dispose();
            entries.Clear();
        }

        private ResourcePoolEntry<T> Lock<T>(string key, Func<T> create) where T : class
        {
            var free = entries.OfType<ResourcePoolEntry<T>>().FirstOrDefault(e => !e.IsLocked && e.Key == key);
            if (free != null)
            {
                free.IsLocked = true;
                return free;
            }
            var entry = new ResourcePoolEntry<T>(key, create());
            entries.Add(entry);
            return entry;
        }
    }
}
