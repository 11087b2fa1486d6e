namespace SeldaVik.Core
{
    /// <summary>
    /// General interface for serialization. Binary blobs could be anything, such as bitmaps,
    /// text, zip files, ...
    /// </summary>
    public interface IBinarySerializable
    {
        byte[] BinaryData { get; }
        void LoadBinaryData(byte[] data);
    }
}
