namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// The type of one channel, or for block-compressed images the block format of the whole image.
    /// </summary>
    public enum ChannelFormat
    {
        UInt8,
        SInt8,
        UInt16,
        SInt16,
        UInt32,
        Float16,
        Float32,
        BC1CompressedImage,
        BC3CompressedImage,
        BC4CompressedImage,
        BC7CompressedImage,
        BC6HSignedCompressedImage,
        BC6HUnsignedCompressedImage,

        BC1 = BC1CompressedImage,
        BC3 = BC3CompressedImage,
        BC4 = BC4CompressedImage,
        BC7 = BC7CompressedImage
    }
}
