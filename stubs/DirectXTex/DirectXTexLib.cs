// Stand-in for DirectXTexLib, the program's wrapper over the native DirectXTex texture library
// (image decode/encode for DDS, PNG, JPEG ... into Direct3D 11 textures). The native library is
// not present on this machine: 2d images in the formats System.Drawing reads (PNG, JPEG, BMP,
// GIF, TIFF) are decoded with it into BGRA8 textures, with a box-filtered mip chain when asked;
// everything else (DDS, volumes, 1d images, encoding) refuses with NotSupportedException. Compiled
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

        public static img_memory_result SaveToMemory(Direct3D11GraphicsDevice graphicsDevice, Texture2dReadView texture, ImageFormat format)
        {
            throw Refuse("encode a texture as " + format);
        }

        public static class NativeMethods
        {
            /// <summary>
            /// No blob is ever handed out by this stand-in, so there is nothing to free.
            /// </summary>
            public static void DeleteBlob(IntPtr blob)
            {
            }
        }
    }
}
