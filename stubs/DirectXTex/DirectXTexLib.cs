// Stand-in for DirectXTexLib, the program's wrapper over the native DirectXTex texture library
// (image decode/encode for DDS, PNG, JPEG ... into Direct3D 11 textures). The native library is
// not present on this machine: 2d images in the formats System.Drawing reads (PNG, JPEG, BMP,
// GIF, TIFF) are decoded with it into BGRA8 textures, with a box-filtered mip chain when asked;
// a 2d texture of 8-bit RGBA or BGRA texels saves its first mip to PNG, JPEG, BMP, GIF or TIFF by
// the path's extension, or to PNG in memory (read back through a staging copy on the immediate
// context); everything else (DDS, volumes, 1d images, block compression) refuses with
// NotSupportedException. Compiled
// into the program (it takes the program's own types), from stubs/. Called members only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SeldaVik.Graphics.Direct3D11.Texture;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using ImageFormat = SeldaVik.Graphics.Direct3D11.Texture.ImageFormat;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class DirectXTexLib
    {
        private static NotSupportedException Refuse(string what)
        {
            return new NotSupportedException("DirectXTex (native) is not available here: cannot " + what + ".");
        }

        public static Texture2dReadView LoadFromFile(Device device, ResourceTracker resourceTracker, string path, bool generateMips)
        {
            using (var stream = File.OpenRead(path))
            {
                return Load(device, resourceTracker, stream, generateMips, "decode the image file " + path);
            }
        }

        public static Texture2dReadView LoadTexture2dFromMemory(Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            var bytes = new byte[dataSize];
            Marshal.Copy(dataPointer, bytes, 0, dataSize);
            using (var stream = new MemoryStream(bytes))
            {
                return Load(device, resourceTracker, stream, generateMips, "decode a 2d image from memory");
            }
        }

        private static Texture2dReadView Load(Device device, ResourceTracker resourceTracker, Stream stream, bool generateMips, string what)
        {
            Bitmap image;
            try
            {
                image = new Bitmap(stream);
            }
            catch (ArgumentException)
            {
                throw Refuse(what + " (only PNG, JPEG, BMP, GIF and TIFF are read here)");
            }

            var levels = new List<byte[]>();
            var handles = new List<GCHandle>();
            var level = image;
            try
            {
                while (true)
                {
                    levels.Add(Bgra(level));
                    if (!generateMips || (level.Width == 1 && level.Height == 1)) break;
                    var next = new Bitmap(Math.Max(1, level.Width / 2), Math.Max(1, level.Height / 2), PixelFormat.Format32bppArgb);
                    using (var graphics = System.Drawing.Graphics.FromImage(next))
                    {
                        graphics.CompositingMode = CompositingMode.SourceCopy;
                        graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.DrawImage(level, 0, 0, next.Width, next.Height);
                    }
                    if (level != image) level.Dispose();
                    level = next;
                }

                var mips = new DataRectangle[levels.Count];
                var width = image.Width;
                for (var i = 0; i < levels.Count; i++)
                {
                    var handle = GCHandle.Alloc(levels[i], GCHandleType.Pinned);
                    handles.Add(handle);
                    mips[i] = new DataRectangle(handle.AddrOfPinnedObject(), Math.Max(1, width >> i) * 4);
                }
                // Every image becomes B8G8R8A8_UNorm here, whatever its bit depth or channels.
                // DirectXTex's WIC loader picks a format that follows the source's pixel format,
                // for example R8_UNorm for 8-bit grey or 16-bit channels for 48- and 64-bit PNGs,
                // so such images keep their precision there but lose it here.
                using (var texture = ImmutableTexture2d.MultipleMips(device, resourceTracker, new Size2(image.Width, image.Height), Format.B8G8R8A8_UNorm, mips))
                {
                    return texture.AcquireReadView();
                }
            }
            finally
            {
                foreach (var handle in handles) handle.Free();
                if (level != image) level.Dispose();
                image.Dispose();
            }
        }

        /// <summary>The pixels as tightly packed rows of B, G, R, A bytes.</summary>
        private static byte[] Bgra(Bitmap bitmap)
        {
            var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = bitmap.Width * 4;
                var bytes = new byte[row * bitmap.Height];
                for (var y = 0; y < bitmap.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * row, row);
                return bytes;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        public static Texture3dReadView LoadTexture3dFromMemory(Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            throw Refuse("decode a volume image from memory");
        }

        public static Texture1dReadView LoadTexture1dFromMemory(Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            throw Refuse("decode a 1d image from memory");
        }

        public static void SaveToFile(Direct3D11GraphicsDevice graphicsDevice, Texture2dReadView texture, string path)
        {
            System.Drawing.Imaging.ImageFormat format;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": format = System.Drawing.Imaging.ImageFormat.Png; break;
                case ".jpg":
                case ".jpeg": format = System.Drawing.Imaging.ImageFormat.Jpeg; break;
                case ".bmp": format = System.Drawing.Imaging.ImageFormat.Bmp; break;
                case ".gif": format = System.Drawing.Imaging.ImageFormat.Gif; break;
                case ".tif":
                case ".tiff": format = System.Drawing.Imaging.ImageFormat.Tiff; break;
                default: throw Refuse("encode " + path + " (only PNG, JPEG, BMP, GIF and TIFF are written here)");
            }
            using (var bitmap = ReadBack(graphicsDevice, texture))
            {
                bitmap.Save(path, format);
            }
        }

        /// <summary>The first mip of a 2d texture of 8-bit RGBA or BGRA texels, through a staging copy.</summary>
        private static Bitmap ReadBack(Direct3D11GraphicsDevice graphicsDevice, Texture2dReadView texture)
        {
            var swap = texture.Format == Format.R8G8B8A8_UNorm || texture.Format == Format.R8G8B8A8_UNorm_SRgb;
            if (!swap && texture.Format != Format.B8G8R8A8_UNorm && texture.Format != Format.B8G8R8A8_UNorm_SRgb)
                throw Refuse("encode " + texture.Format + " texels");

            var device = (Device)graphicsDevice;
            var size = texture.Size;
            var description = new Texture2DDescription
            {
                Width = size.Width, Height = size.Height, MipLevels = 1, ArraySize = 1, Format = texture.Format,
                SampleDescription = new SampleDescription(1, 0), Usage = ResourceUsage.Staging, CpuAccessFlags = CpuAccessFlags.Read
            };
            using (var staging = new Texture2D(device, description))
            {
                var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
                var context = device.ImmediateContext;
                context.CopySubresourceRegion(texture.ParentTexture, 0, null, staging, 0);
                DataStream stream;
                var box = context.MapSubresource(staging, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out stream);
                var row = new byte[size.Width * 4];
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, size.Width, size.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (var y = 0; y < size.Height; y++)
                    {
                        Marshal.Copy(box.DataPointer + y * box.RowPitch, row, 0, row.Length);
                        if (swap)
                            for (var x = 0; x < row.Length; x += 4) { var r = row[x]; row[x] = row[x + 2]; row[x + 2] = r; }
                        Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                    context.UnmapSubresource(staging, 0);
                    stream.Dispose();
                }
                return bitmap;
            }
        }

        public static void SaveToFileBlockCompressed(Direct3D11GraphicsDevice graphicsDevice, Texture2dReadView texture, string path, DdsBlockType blockType)
        {
            throw Refuse("encode a block-compressed image");
        }

        public static void SaveToFile(Direct3D11GraphicsDevice graphicsDevice, Texture3dReadView texture, string path)
        {
            throw Refuse("encode a volume image");
        }

        public static void SaveToFile(Direct3D11GraphicsDevice graphicsDevice, Texture1dReadView texture, string path)
        {
            throw Refuse("encode a 1d image");
        }

        /// <summary>The texture encoded as a PNG file in a native blob, freed by <see cref="NativeMethods.DeleteBlob"/>.</summary>
        public static img_memory_result SaveToMemory(Direct3D11GraphicsDevice graphicsDevice, Texture2dReadView texture, ImageFormat format)
        {
            using (var bitmap = ReadBack(graphicsDevice, texture))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                var bytes = stream.ToArray();
                var blob = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, blob, bytes.Length);
                return new img_memory_result { retCode = 0, data = new DataPointer(blob, bytes.Length), blob = blob };
            }
        }

        public static class NativeMethods
        {
            /// <summary>Frees a blob that <see cref="SaveToMemory"/> handed out.</summary>
            public static void DeleteBlob(IntPtr blob)
            {
                Marshal.FreeHGlobal(blob);
            }
        }
    }
}
