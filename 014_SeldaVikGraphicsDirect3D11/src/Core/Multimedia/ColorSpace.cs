/*
 * Names whether an image's stored values are linear or sRGB-encoded.
 */
namespace SeldaVik.Core.Multimedia
{
    public enum ColorSpace
    {
        Linear,
        sRGB
    }
}
