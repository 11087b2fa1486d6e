namespace SeldaVik.Graphics.Direct3D11.Texture
{
    /// <summary>
    /// The container an image is encoded to when a texture is saved to memory or copied to the
    /// clipboard.
    /// </summary>
    public enum ImageFormat
    {
        PNG
    }
}
