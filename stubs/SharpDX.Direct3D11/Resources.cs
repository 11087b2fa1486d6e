// Stand-in for SharpDX.Direct3D11 (see README.md): resources keep their description and their
// bytes, one array a subresource (mip level by array slice), rows packed with no padding.
using SharpDX.DXGI;
using System;
using System.Runtime.CompilerServices;

namespace SharpDX.Direct3D11
{
    public abstract class Resource : DeviceChild
    {
        internal byte[][] Subresources;
        internal int[] RowPitches;
        internal int[] DepthPitches;

        protected Resource(Device device) : base(device) { }

        /// <summary>The mip levels a slice holds.</summary>
        internal abstract int MipLevels { get; }

        /// <summary>Lays out the subresources: each mip halves width, height and depth, down to 1.</summary>
        protected void Allocate(int width, int height, int depth, int mipLevels, int arraySize, Format format)
        {
            if (mipLevels == 0)
            {
                var size = Math.Max(width, Math.Max(height, depth));
                while (size > 1) { size >>= 1; mipLevels++; }
                mipLevels++;
            }
            var count = mipLevels * Math.Max(arraySize, 1);
            Subresources = new byte[count][];
            RowPitches = new int[count];
            DepthPitches = new int[count];
            var bits = Math.Max(FormatHelper.SizeOfInBits(format), 8);
            for (var slice = 0; slice < Math.Max(arraySize, 1); slice++)
            {
                for (var mip = 0; mip < mipLevels; mip++)
                {
                    var index = mip + slice * mipLevels;
                    var w = Math.Max(width >> mip, 1);
                    var h = Math.Max(height >> mip, 1);
                    var d = Math.Max(depth >> mip, 1);
                    RowPitches[index] = (w * bits + 7) / 8;
                    DepthPitches[index] = RowPitches[index] * h;
                    Subresources[index] = new byte[DepthPitches[index] * d];
                }
            }
        }

        public int CalculateSubResourceIndex(int mipSlice, int arraySlice, out int mipSize)
        {
            var index = mipSlice + arraySlice * MipLevels;
            mipSize = Subresources[index].Length;
            return index;
        }

        private static readonly ConditionalWeakTable<SwapChain, Texture2D> BackBuffers = new ConditionalWeakTable<SwapChain, Texture2D>();

        /// <summary>The back buffer of a swap chain: a texture the size and format of its buffers,
        /// made anew when the buffers are resized.</summary>
        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : Resource
        {
            return (T)(Resource)BackBuffers.GetValue(swapChain, chain =>
            {
                chain.BuffersResized += (s, e) => BackBuffers.Remove(chain);
                var mode = chain.Description.ModeDescription;
                return new Texture2D((Device)chain.Device, new Texture2DDescription
                {
                    Width = mode.Width, Height = mode.Height, MipLevels = 1, ArraySize = 1, Format = mode.Format,
                    SampleDescription = new SampleDescription(1, 0), BindFlags = BindFlags.RenderTarget
                });
            });
        }
    }

    public class Buffer : Resource
    {
        public Buffer(Device device, BufferDescription description) : base(device)
        {
            Description = description;
            Allocate(description.SizeInBytes, 1, 1, 1, 1, Format.R8_UInt);
        }

        public BufferDescription Description { get; private set; }

        internal override int MipLevels { get { return 1; } }
    }

    public class Texture1D : Resource
    {
        public Texture1D(Device device, Texture1DDescription description) : base(device)
        {
            Allocate(description.Width, 1, 1, description.MipLevels, description.ArraySize, description.Format);
            description.MipLevels = Subresources.Length / Math.Max(description.ArraySize, 1);
            Description = description;
        }

        public Texture1DDescription Description { get; private set; }

        internal override int MipLevels { get { return Description.MipLevels; } }
    }

    public class Texture2D : Resource
    {
        public Texture2D(Device device, Texture2DDescription description) : base(device)
        {
            Allocate(description.Width, description.Height, 1, description.MipLevels, description.ArraySize, description.Format);
            description.MipLevels = Subresources.Length / Math.Max(description.ArraySize, 1);
            Description = description;
        }

        public Texture2DDescription Description { get; private set; }

        internal override int MipLevels { get { return Description.MipLevels; } }
    }

    public class Texture3D : Resource
    {
        public Texture3D(Device device, Texture3DDescription description) : base(device)
        {
            Allocate(description.Width, description.Height, description.Depth, description.MipLevels, 1, description.Format);
            description.MipLevels = Subresources.Length;
            Description = description;
        }

        public Texture3DDescription Description { get; private set; }

        internal override int MipLevels { get { return Description.MipLevels; } }
    }
}
