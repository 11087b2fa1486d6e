/*
 * Groups the settings for encoding an image: the target format, quality, DXGI format and DDS block
 * compression choices. CompressDDS and Dither are ints rather than bools.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    public struct ImageOptions
    {
        public ImageFormat Format;
        public float Quality;
        public SharpDX.DXGI.Format DxgiFormat;
        public int CompressDDS;
        public DdsBlockType BlockType;
        public int Dither;
        public BC7Mode BC7Mode;
    }
}
