namespace SeldaVik.Core.Library
{
    /// <summary>
    /// How an item's bytes are stored.
    /// </summary>
    public enum CompressionMode
    {
        None,
        Deflate
    }
}
