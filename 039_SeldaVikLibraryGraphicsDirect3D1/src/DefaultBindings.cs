namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// First vertex stage read slot of the particle sources; they detach their buffers from here.
    /// </summary>
    public enum DefaultBindings
    {
        VSAttachmentStart = 0
    }
}
