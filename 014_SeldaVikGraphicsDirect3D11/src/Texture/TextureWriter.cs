/*
 * Plain option structs for loading and saving images, with lowercase field names and an int
 * generateMipChain instead of a bool.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    public struct img_load_options
    {
        public int mipLevels;
    }

    public struct img_save_options
    {
        public ImageFormat format;

        public int generateMipChain;
        public float jpegQuality;
        public BC7Mode bc7quality;
    }
}
