// Part of the FeralTic stand-in (see README.md), not a FeralTic API: the pixels of a texture in
// memory, one packed array a subresource (mip level by array slice), as files hold them and as
// the SharpDX stand-in's textures keep them.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    internal class TextureData
    {
        public TextureData(Format format, int width, int height, int mipLevels, int arraySize)
        {
            Format = format;
            Width = width;
            Height = height;
            MipLevels = mipLevels;
            ArraySize = arraySize;
            Subresources = new byte[mipLevels * arraySize][];
        }

        public Format Format { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MipLevels { get; private set; }
        public int ArraySize { get; private set; }

        /// <summary>Indexed mip + slice * MipLevels, as Direct3D numbers subresources.</summary>
        public byte[][] Subresources { get; private set; }

        private bool IsRgba8
        {
            get
            {
                return Format == Format.R8G8B8A8_UNorm || Format == Format.R8G8B8A8_UNorm_SRgb
                    || Format == Format.B8G8R8A8_UNorm || Format == Format.B8G8R8A8_UNorm_SRgb || Format == Format.B8G8R8X8_UNorm;
            }
        }

        /// <summary>
        /// With mips, a single level of four 8-bit channels gets its chain built by averaging 2x2
        /// blocks; without, only the first level of each slice is kept.
        /// </summary>
        public TextureData WithMips(bool mips)
        {
            if (!mips)
            {
                if (MipLevels == 1)
                    return this;
                var top = new TextureData(Format, Width, Height, 1, ArraySize);
                for (int slice = 0; slice < ArraySize; slice++)
                    top.Subresources[slice] = Subresources[slice * MipLevels];
                return top;
            }
            // DirectXTex's GenerateMipMaps also filters other uncompressed formats, such as float
            // ones. This stub builds a chain only for four 8-bit channels, by a 2x2 box average,
            // and returns any other single-level texture without one.
            if (MipLevels > 1 || !IsRgba8)
                return this;

            int levels = 1;
            for (int size = Math.Max(Width, Height); size > 1; size >>= 1)
                levels++;
            var chain = new TextureData(Format, Width, Height, levels, ArraySize);
            for (int slice = 0; slice < ArraySize; slice++)
            {
                var previous = Subresources[slice];
                chain.Subresources[slice * levels] = previous;
                for (int mip = 1; mip < levels; mip++)
                {
                    int pw = Math.Max(Width >> (mip - 1), 1), ph = Math.Max(Height >> (mip - 1), 1);
                    int w = Math.Max(Width >> mip, 1), h = Math.Max(Height >> mip, 1);
                    var level = new byte[w * h * 4];
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            int x0 = Math.Min(x * 2, pw - 1), x1 = Math.Min(x * 2 + 1, pw - 1);
                            int y0 = Math.Min(y * 2, ph - 1), y1 = Math.Min(y * 2 + 1, ph - 1);
                            for (int c = 0; c < 4; c++)
                            {
                                int sum = previous[(y0 * pw + x0) * 4 + c] + previous[(y0 * pw + x1) * 4 + c]
                                    + previous[(y1 * pw + x0) * 4 + c] + previous[(y1 * pw + x1) * 4 + c];
                                level[(y * w + x) * 4 + c] = (byte)((sum + 2) / 4);
                            }
                        }
                    }
                    chain.Subresources[slice * levels + mip] = level;
                    previous = level;
                }
            }
            return chain;
        }

        /// <summary>Makes the texture and writes each subresource into it through the device's context.</summary>
        public Texture2D CreateTexture(DxDevice device, ResourceOptionFlags optionFlags)
        {
            var texture = new Texture2D(device.Device, new Texture2DDescription
            {
                Width = Width,
                Height = Height,
                MipLevels = MipLevels,
                ArraySize = ArraySize,
                Format = Format,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.ShaderResource,
                OptionFlags = optionFlags
            });
            var context = device.Device.ImmediateContext;
            lock (context)
            {
                for (int i = 0; i < Subresources.Length; i++)
                {
                    DataStream stream;
                    context.MapSubresource(texture, i, MapMode.Write, MapFlags.None, out stream);
                    using (stream)
                    {
                        stream.Write(Subresources[i], 0, (int)Math.Min(Subresources[i].Length, stream.Length));
                    }
                    context.UnmapSubresource(texture, i);
                }
            }
            return texture;
        }

        /// <summary>Copies the texture into a staging texture and reads every subresource back.</summary>
        public static TextureData FromTexture(RenderContext context, Texture2D texture)
        {
            var description = texture.Description;
            var data = new TextureData(description.Format, description.Width, description.Height, description.MipLevels, description.ArraySize);
            description.Usage = ResourceUsage.Staging;
            description.BindFlags = BindFlags.None;
            description.CpuAccessFlags = CpuAccessFlags.Read;
            description.OptionFlags = ResourceOptionFlags.None;
            using (var staging = new Texture2D(texture.Device, description))
            {
                var deviceContext = context.Context;
                lock (deviceContext)
                {
                    deviceContext.CopyResource(texture, staging);
                    for (int i = 0; i < data.Subresources.Length; i++)
                    {
                        DataStream stream;
                        deviceContext.MapSubresource(staging, i, MapMode.Read, MapFlags.None, out stream);
                        using (stream)
                        {
                            data.Subresources[i] = stream.ReadRange<byte>((int)stream.Length);
                        }
                        deviceContext.UnmapSubresource(staging, i);
                    }
                }
            }
            return data;
        }

        /// <summary>Decodes an image file's pixels as one B8G8R8A8 level.</summary>
        public static TextureData FromBitmap(Bitmap image)
        {
            var data = new TextureData(Format.B8G8R8A8_UNorm, image.Width, image.Height, 1, 1);
            var locked = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new byte[image.Width * image.Height * 4];
                for (int y = 0; y < image.Height; y++)
                    Marshal.Copy(locked.Scan0 + y * locked.Stride, pixels, y * image.Width * 4, image.Width * 4);
                data.Subresources[0] = pixels;
            }
            finally
            {
                image.UnlockBits(locked);
            }
            return data;
        }

        /// <summary>The first level of the first slice as an image; only four 8-bit channels convert.</summary>
        public Bitmap ToBitmap()
        {
            if (!IsRgba8)
                throw new NotSupportedException("A " + Format + " texture can't be saved as an image; save it as dds");
            bool swap = Format == Format.R8G8B8A8_UNorm || Format == Format.R8G8B8A8_UNorm_SRgb;
            bool opaque = Format == Format.B8G8R8X8_UNorm;
            var pixels = (byte[])Subresources[0].Clone();
            for (int i = 0; i < pixels.Length; i += 4)
            {
                if (swap)
                {
                    var r = pixels[i];
                    pixels[i] = pixels[i + 2];
                    pixels[i + 2] = r;
                }
                if (opaque)
                    pixels[i + 3] = 255;
            }
            var image = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            var locked = image.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < Height; y++)
                    Marshal.Copy(pixels, y * Width * 4, locked.Scan0 + y * locked.Stride, Width * 4);
            }
            finally
            {
                image.UnlockBits(locked);
            }
            return image;
        }
    }
}
