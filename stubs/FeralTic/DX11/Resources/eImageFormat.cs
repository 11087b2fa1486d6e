// Stand-in for FeralTic's eImageFormat (the FeralTic DX11 layer, see README.md): the file formats
// TextureLoader saves to; the name is also the file extension.
namespace FeralTic.DX11.Resources
{
    public enum eImageFormat
    {
        Png,
        Bmp,
        Jpg,
        Gif,
        Tiff,
        Dds
    }
}
