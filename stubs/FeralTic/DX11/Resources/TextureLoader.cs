// Stand-in for FeralTic's TextureLoader (the FeralTic DX11 layer, see README.md): textures loaded
// from image files (png, jpg, bmp, gif, tiff through System.Drawing, dds as DdsFile reads it) and
// saved back to them, on the SharpDX stand-in's textures.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Resources
{
    public static class TextureLoader
    {
        public static DX11Texture2D LoadFromFile(DxDevice device, string path, bool mips)
        {
            return new DX11Texture2D(Decode(File.ReadAllBytes(path)).WithMips(mips).CreateTexture(device, ResourceOptionFlags.None));
        }

        public static DX11Texture2D LoadFromMemory(RenderDevice device, IntPtr data, int length, bool mips)
        {
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            return new DX11Texture2D(Decode(bytes).WithMips(mips).CreateTexture(device, ResourceOptionFlags.None));
        }

        public static DX11Texture2D LoadFromMemory(RenderDevice device, IntPtr data, int length)
        {
            return LoadFromMemory(device, data, length, false);
        }

        public static DX11TextureCube LoadCubeTextureFromMemory(RenderDevice device, IntPtr data, int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            bool isCube;
            var texture = Decode(bytes, out isCube);
            if (!isCube)
                throw new InvalidDataException("The data holds no cube texture");
            return new DX11TextureCube(texture.CreateTexture(device, ResourceOptionFlags.TextureCube));
        }

        /// <summary>The first row of the image.</summary>
        public static DX11Texture1D LoadTexture1DFromMemory(RenderDevice device, IntPtr data, int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            var texture = Decode(bytes);
            var row = new byte[texture.Subresources[0].Length / texture.Height];
            System.Buffer.BlockCopy(texture.Subresources[0], 0, row, 0, row.Length);
            var handle = GCHandle.Alloc(row, GCHandleType.Pinned);
            try
            {
                return new DX11Texture1D(device, texture.Width, texture.Format, ResourceUsage.Immutable, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>A DDS volume: its slices of the first mip.</summary>
        public static DX11Texture3D LoadTexture3D(RenderDevice device, string path)
        {
            return new DX11Texture3D(device, Decode(File.ReadAllBytes(path)));
        }

        /// <summary>The file must hold a cube: six faces a slice.</summary>
        public static DX11TextureCube LoadCubeTextureFromFile(RenderDevice device, string path, bool mips)
        {
            bool isCube;
            var data = Decode(File.ReadAllBytes(path), out isCube);
            if (!isCube)
                throw new InvalidDataException(path + " holds no cube texture");
            return new DX11TextureCube(data.WithMips(mips).CreateTexture(device, ResourceOptionFlags.TextureCube));
        }

        /// <summary>Every slice of the file; an image of one slice gives an array of one.</summary>
        public static DX11TextureArray2D LoadTextureArrayFromFile(RenderDevice device, string path, bool mips)
        {
            return new DX11TextureArray2D(Decode(File.ReadAllBytes(path)).WithMips(mips).CreateTexture(device, ResourceOptionFlags.None));
        }

        /// <summary>
        /// The files of the folder's top level in name order, each that decodes as an image; a
        /// folder that doesn't exist gives none.
        /// </summary>
        public static List<DX11Texture2D> LoadFromFolder(RenderDevice device, string path, bool mips)
        {
            var textures = new List<DX11Texture2D>();
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return textures;

            foreach (var file in Directory.GetFiles(path).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                TextureData data;
                try
                {
                    data = Decode(File.ReadAllBytes(file));
                }
                catch (Exception)
                {
                    continue;
                }
                textures.Add(new DX11Texture2D(data.WithMips(mips).CreateTexture(device, ResourceOptionFlags.None)));
            }
            return textures;
        }

        /// <summary>The format comes from the path's extension.</summary>
        public static void SaveToFile(RenderDevice device, RenderContext context, IDxTexture2D texture, string path)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            File.WriteAllBytes(path, Encode(context, texture, FormatOfPath(path)));
        }

        /// <summary>A 1D texture is saved as an image one texel high; the format comes from the path's extension.</summary>
        public static void SaveToFile(RenderDevice device, RenderContext context, DX11Texture1D texture, string path)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            var data = new TextureData(texture.Format, texture.Width, 1, 1, 1);
            var description = texture.Resource.Description;
            description.Usage = ResourceUsage.Staging;
            description.BindFlags = BindFlags.None;
            description.CpuAccessFlags = CpuAccessFlags.Read;
            using (var staging = new Texture1D(texture.Resource.Device, description))
            {
                var deviceContext = context.Context;
                lock (deviceContext)
                {
                    deviceContext.CopyResource(texture.Resource, staging);
                    DataStream stream;
                    deviceContext.MapSubresource(staging, 0, MapMode.Read, MapFlags.None, out stream);
                    using (stream)
                    {
                        data.Subresources[0] = stream.ReadRange<byte>((int)stream.Length);
                    }
                    deviceContext.UnmapSubresource(staging, 0);
                }
            }
            var format = FormatOfPath(path);
            if (format == eImageFormat.Dds)
            {
                File.WriteAllBytes(path, DdsFile.Write(data, false));
                return;
            }
            using (var image = data.ToBitmap())
            {
                image.Save(path, ImageFormatOf(format));
            }
        }

        /// <summary>Encodes the texture in memory and hands the encoded bytes to apply.</summary>
        public static void SaveToMemoryAndApply(RenderDevice device, RenderContext context, IDxTexture2D texture, eImageFormat format, Action<DataStream> apply)
        {
            var bytes = Encode(context, texture, format);
            using (var stream = DataStream.Create(bytes, true, false))
            {
                apply(stream);
            }
        }

        private static byte[] Encode(RenderContext context, IDxTexture2D texture, eImageFormat format)
        {
            var data = TextureData.FromTexture(context, texture.Resource);
            if (format == eImageFormat.Dds)
                return DdsFile.Write(data, (texture.Resource.Description.OptionFlags & ResourceOptionFlags.TextureCube) != 0);

            using (var image = data.ToBitmap())
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormatOf(format));
                return stream.ToArray();
            }
        }

        private static TextureData Decode(byte[] bytes)
        {
            bool isCube;
            return Decode(bytes, out isCube);
        }

        private static TextureData Decode(byte[] bytes, out bool isCube)
        {
            if (DdsFile.IsDds(bytes))
                return DdsFile.Read(bytes, out isCube);

            isCube = false;
            using (var stream = new MemoryStream(bytes))
            using (var image = new Bitmap(stream))
            {
                return TextureData.FromBitmap(image);
            }
        }

        private static eImageFormat FormatOfPath(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return eImageFormat.Png;
                case ".bmp": return eImageFormat.Bmp;
                case ".jpg":
                case ".jpeg": return eImageFormat.Jpg;
                case ".gif": return eImageFormat.Gif;
                case ".tif":
                case ".tiff": return eImageFormat.Tiff;
                case ".dds": return eImageFormat.Dds;
                default: throw new NotSupportedException("No image format has the extension of " + path);
            }
        }

        private static ImageFormat ImageFormatOf(eImageFormat format)
        {
            switch (format)
            {
                case eImageFormat.Bmp: return ImageFormat.Bmp;
                case eImageFormat.Jpg: return ImageFormat.Jpeg;
                case eImageFormat.Gif: return ImageFormat.Gif;
                case eImageFormat.Tiff: return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }
    }
}
