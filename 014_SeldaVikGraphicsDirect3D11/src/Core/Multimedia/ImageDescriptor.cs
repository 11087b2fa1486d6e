namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// Size, row stride and channel layout of an image in memory.
    /// </summary>
    public struct ImageDescriptor
    {
        public int Width;
        public int Height;
        public int RowStrideInBytes;
        public int ChannelCount;
        public ChannelFormat ChannelFormat;
        public ColorSpace ColorSpace;
    }
}
