// Part of the FeralTic stand-in (see README.md), not a FeralTic API: the DirectDraw Surface file
// (the "DDS " magic, the 124-byte header, the optional DX10 header, then each slice's mip levels
// in turn), read and written for uncompressed and block-compressed formats.
using System;
using System.IO;
using System.Text;
using SharpDX.DXGI;

namespace FeralTic.DX11.Resources
{
    internal static class DdsFile
    {
        private const int Magic = 0x20534444; // "DDS "
        private const int FlagsCapsHeightWidthPixelFormat = 0x1 | 0x2 | 0x4 | 0x1000;
        private const int FlagMipMapCount = 0x20000;
        private const int PixelFormatFourCC = 0x4;
        private const int PixelFormatRgb = 0x40;
        private const int PixelFormatAlpha = 0x1;
        private const int Caps2CubeMap = 0x200;
        private const int Caps2AllFaces = 0xFC00;
        private const int MiscTextureCube = 0x4;
        private const int FlagDepth = 0x800000;

        public static bool IsDds(byte[] bytes)
        {
            return bytes.Length >= 128 && BitConverter.ToInt32(bytes, 0) == Magic;
        }

        /// <summary>A cube file gives six slices a cube, and isCube tells it was one.</summary>
        public static TextureData Read(byte[] bytes, out bool isCube)
        {
            if (!IsDds(bytes) || BitConverter.ToInt32(bytes, 4) != 124)
                throw new InvalidDataException("Not a DDS file");

            int flags = BitConverter.ToInt32(bytes, 8);
            int height = BitConverter.ToInt32(bytes, 12);
            int width = BitConverter.ToInt32(bytes, 16);
            int mipLevels = (flags & FlagMipMapCount) != 0 ? Math.Max(BitConverter.ToInt32(bytes, 28), 1) : 1;
            int pfFlags = BitConverter.ToInt32(bytes, 80);
            string fourCC = Encoding.ASCII.GetString(bytes, 84, 4);
            int caps2 = BitConverter.ToInt32(bytes, 112);

            int offset = 128;
            int arraySize = 1;
            Format format;
            isCube = (caps2 & Caps2CubeMap) != 0;
            if ((pfFlags & PixelFormatFourCC) != 0 && fourCC == "DX10")
            {
                format = (Format)BitConverter.ToInt32(bytes, 128);
                isCube = (BitConverter.ToInt32(bytes, 136) & MiscTextureCube) != 0;
                arraySize = Math.Max(BitConverter.ToInt32(bytes, 140), 1);
                offset = 148;
            }
            else if ((pfFlags & PixelFormatFourCC) != 0)
            {
                format = FromFourCC(fourCC);
            }
            else
            {
                format = FromMasks(pfFlags, BitConverter.ToInt32(bytes, 88), BitConverter.ToUInt32(bytes, 92), BitConverter.ToUInt32(bytes, 104));
            }
            if (isCube)
                arraySize *= 6;
            // DirectXTex loads a volume DDS as a 3D texture that keeps all its mip levels.
            if ((flags & FlagDepth) != 0 && BitConverter.ToInt32(bytes, 24) > 1)
            {
                // A volume: its depth slices of the first mip, read as slices.
                arraySize = BitConverter.ToInt32(bytes, 24);
                mipLevels = 1;
            }

            var data = new TextureData(format, width, height, mipLevels, arraySize);
            for (int slice = 0; slice < arraySize; slice++)
            {
                for (int mip = 0; mip < mipLevels; mip++)
                {
                    int size = SurfaceSize(format, Math.Max(width >> mip, 1), Math.Max(height >> mip, 1));
                    if (offset + size > bytes.Length)
                        throw new InvalidDataException("The DDS file is shorter than its header tells");
                    var surface = new byte[size];
                    Buffer.BlockCopy(bytes, offset, surface, 0, size);
                    data.Subresources[mip + slice * mipLevels] = surface;
                    offset += size;
                }
            }
            return data;
        }

        /// <summary>Always with a DX10 header, so any format, array and cube are kept.</summary>
        public static byte[] Write(TextureData data, bool isCube)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Magic);
                writer.Write(124);
                writer.Write(FlagsCapsHeightWidthPixelFormat | FlagMipMapCount);
                writer.Write(data.Height);
                writer.Write(data.Width);
                writer.Write(SurfaceSize(data.Format, data.Width, 1));
                writer.Write(0);
                writer.Write(data.MipLevels);
                writer.Write(new byte[44]);
                writer.Write(32);
                writer.Write(PixelFormatFourCC);
                writer.Write(Encoding.ASCII.GetBytes("DX10"));
                writer.Write(new byte[20]);
                writer.Write(0x1000 | (data.MipLevels > 1 ? 0x400008 : 0));
                writer.Write(isCube ? Caps2CubeMap | Caps2AllFaces : 0);
                writer.Write(new byte[12]);
                writer.Write((int)data.Format);
                writer.Write(3); // a 2D texture
                writer.Write(isCube ? MiscTextureCube : 0);
                writer.Write(isCube ? data.ArraySize / 6 : data.ArraySize);
                writer.Write(0);
                for (int i = 0; i < data.Subresources.Length; i++)
                {
                    int mip = i % data.MipLevels;
                    int size = SurfaceSize(data.Format, Math.Max(data.Width >> mip, 1), Math.Max(data.Height >> mip, 1));
                    var surface = new byte[size];
                    Buffer.BlockCopy(data.Subresources[i], 0, surface, 0, Math.Min(size, data.Subresources[i].Length));
                    writer.Write(surface);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static int SurfaceSize(Format format, int width, int height)
        {
            int blockBytes = BlockBytes(format);
            if (blockBytes > 0)
                return Math.Max((width + 3) / 4, 1) * blockBytes * Math.Max((height + 3) / 4, 1);
            return (width * format.SizeOfInBits() + 7) / 8 * height;
        }

        private static int BlockBytes(Format format)
        {
            int f = (int)format;
            if ((f >= 70 && f <= 72) || (f >= 79 && f <= 81))
                return 8;
            if ((f >= 73 && f <= 78) || (f >= 82 && f <= 84) || (f >= 94 && f <= 99))
                return 16;
            return 0;
        }

        private static Format FromFourCC(string fourCC)
        {
            // DirectXTex also reads other four-character codes, such as BC4S and BC5S. This stub
            // takes only the codes listed and throws NotSupportedException for the rest.
            switch (fourCC)
            {
                case "DXT1": return Format.BC1_UNorm;
                case "DXT2":
                case "DXT3": return Format.BC2_UNorm;
                case "DXT4":
                case "DXT5": return Format.BC3_UNorm;
                case "ATI1":
                case "BC4U": return Format.BC4_UNorm;
                case "ATI2":
                case "BC5U": return Format.BC5_UNorm;
                default: throw new NotSupportedException("DDS four-character code " + fourCC);
            }
        }

        private static Format FromMasks(int pfFlags, int bitCount, uint redMask, uint alphaMask)
        {
            // DirectXTex also reads 16-bit, luminance and alpha-only mask layouts. This stub takes
            // only 32-bit RGB masks whose red channel sits in the low or third byte.
            if ((pfFlags & PixelFormatRgb) != 0 && bitCount == 32)
            {
                if (redMask == 0xFF)
                    return Format.R8G8B8A8_UNorm;
                if (redMask == 0xFF0000)
                    return (pfFlags & PixelFormatAlpha) != 0 || alphaMask != 0 ? Format.B8G8R8A8_UNorm : Format.B8G8R8X8_UNorm;
            }
            throw new NotSupportedException("DDS pixel format of " + bitCount + " bits, red mask 0x" + redMask.ToString("X"));
        }
    }
}
