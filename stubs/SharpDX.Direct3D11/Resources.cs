// Stand-in for SharpDX.Direct3D11 (see README.md): resources keep their description and their
// bytes, one array a subresource (mip level by array slice), rows packed with no padding.
using SharpDX.DXGI;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SharpDX.Direct3D11
{
    public abstract class Resource : DeviceChild
    {
        internal byte[][] Subresources;
        internal int[] RowPitches;
        internal int[] DepthPitches;

        /// <summary>The format the resource was made with (raw bytes for buffers).</summary>
        internal Format Format;

        /// <summary>Bytes of one element along X: one for buffers, a pixel for textures.</summary>
        internal int BytesPerElement = 1;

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
            Format = format;
            BytesPerElement = bits / 8;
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

        /// <summary>The whole of a subresource as a box, in elements.</summary>
        internal ResourceRegion FullRegion(int subresource)
        {
            var height = DepthPitches[subresource] / RowPitches[subresource];
            var depth = Subresources[subresource].Length / DepthPitches[subresource];
            return new ResourceRegion(0, 0, 0, RowPitches[subresource] / BytesPerElement, height, depth);
        }

        /// <summary>Copies rows from memory into a box of a subresource; rows and slices falling
        /// outside the subresource, or past sourceSize bytes, are left out.</summary>
        internal void WriteRegion(int subresource, IntPtr source, int sourceRowPitch, int sourceDepthPitch, ResourceRegion box, int sourceSize = int.MaxValue)
        {
            var bytes = Subresources[subresource];
            var rowPitch = RowPitches[subresource];
            var depthPitch = DepthPitches[subresource];
            var full = FullRegion(subresource);
            var left = Math.Max(box.Left, 0);
            var width = (Math.Min(box.Right, full.Right) - left) * BytesPerElement;
            if (width <= 0) return;
            for (var z = Math.Max(box.Front, 0); z < Math.Min(box.Back, full.Back); z++)
            {
                for (var y = Math.Max(box.Top, 0); y < Math.Min(box.Bottom, full.Bottom); y++)
                {
                    var from = (z - box.Front) * (long)sourceDepthPitch + (y - box.Top) * (long)sourceRowPitch + (left - box.Left) * BytesPerElement;
                    var count = (int)Math.Min(width, sourceSize - from);
                    if (count <= 0) continue;
                    Marshal.Copy(new IntPtr(source.ToInt64() + from), bytes, z * depthPitch + y * rowPitch + left * BytesPerElement, count);
                }
            }
        }

        /// <summary>Repeats a packed element over every subresource; a null element changes nothing.</summary>
        internal void Fill(byte[] element)
        {
            if (element == null) return;
            foreach (var bytes in Subresources)
            {
                for (var i = 0; i + element.Length <= bytes.Length; i += element.Length)
                {
                    System.Buffer.BlockCopy(element, 0, bytes, i, element.Length);
                }
            }
        }

        /// <summary>Initial data: one box a subresource, its pitches telling how its rows lie in memory.</summary>
        protected void Initialize(DataBox[] data)
        {
            if (data == null) return;
            for (var i = 0; i < data.Length && i < Subresources.Length; i++)
            {
                if (data[i].DataPointer == IntPtr.Zero) continue;
                var rowPitch = data[i].RowPitch != 0 ? data[i].RowPitch : RowPitches[i];
                var depthPitch = data[i].SlicePitch != 0 ? data[i].SlicePitch : rowPitch * (DepthPitches[i] / RowPitches[i]);
                WriteRegion(i, data[i].DataPointer, rowPitch, depthPitch, FullRegion(i));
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
            // The index argument is ignored here, and every index gives the one cached texture;
            // SharpDX instead asks the swap chain for the buffer at that index.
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
        /// <summary>
        /// No check is made on the description here: a SizeInBytes of 0 gives an empty byte array,
        /// whereas Direct3D 11 refuses to create such a buffer and SharpDX throws.
        /// </summary>
        public Buffer(Device device, BufferDescription description) : base(device)
        {
            Description = description;
            Allocate(description.SizeInBytes, 1, 1, 1, 1, Format.R8_UInt);
            Format = Format.Unknown;
        }

        public Buffer(Device device, IntPtr dataPointer, BufferDescription description) : this(device, description)
        {
            Initialize(new[] { new DataBox(dataPointer) });
        }

        /// <summary>Takes the stream's bytes from its start; a null stream leaves the buffer zeroed.</summary>
        public Buffer(Device device, DataStream data, BufferDescription description) : this(device, description)
        {
            if (data != null) Initialize(new[] { new DataBox(data.DataPointer) });
        }

        public BufferDescription Description { get; private set; }

        internal override int MipLevels { get { return 1; } }
    }

    public class Texture1D : Resource
    {
        /// <summary>
        /// Sizes of 0 are not refused here, and the same holds for Texture2D and Texture3D:
        /// Allocate clamps each mip to at least one element, so a width of 0 gives a texture one
        /// element wide. Direct3D 11 fails such a creation, and SharpDX throws.
        /// </summary>
        public Texture1D(Device device, Texture1DDescription description) : base(device)
        {
            Allocate(description.Width, 1, 1, description.MipLevels, description.ArraySize, description.Format);
            description.MipLevels = Subresources.Length / Math.Max(description.ArraySize, 1);
            Description = description;
        }

        public Texture1D(Device device, Texture1DDescription description, DataStream[] data) : this(device, description)
        {
            if (data != null) Initialize(Array.ConvertAll(data, d => new DataBox(d == null ? IntPtr.Zero : d.DataPointer)));
        }

        public Texture1D(Device device, Texture1DDescription description, DataBox[] data) : this(device, description)
        {
            Initialize(data);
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

        public Texture2D(Device device, Texture2DDescription description, DataRectangle[] data) : this(device, description)
        {
            if (data != null) Initialize(Array.ConvertAll(data, d => new DataBox(d.DataPointer, d.Pitch, 0)));
        }

        public Texture2D(Device device, Texture2DDescription description, DataBox[] data) : this(device, description)
        {
            Initialize(data);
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

        public Texture3D(Device device, Texture3DDescription description, DataBox[] data) : this(device, description)
        {
            Initialize(data);
        }

        public Texture3DDescription Description { get; private set; }

        internal override int MipLevels { get { return Description.MipLevels; } }
    }
}

namespace SharpDX.Direct3D11
{
    /// <summary>A box of a subresource in elements (bytes for buffers), the right, bottom and back edges excluded.</summary>
    public struct ResourceRegion
    {
        public int Left;
        public int Top;
        public int Front;
        public int Right;
        public int Bottom;
        public int Back;

        public ResourceRegion(int left, int top, int front, int right, int bottom, int back)
        {
            Left = left; Top = top; Front = front; Right = right; Bottom = bottom; Back = back;
        }
    }
}
