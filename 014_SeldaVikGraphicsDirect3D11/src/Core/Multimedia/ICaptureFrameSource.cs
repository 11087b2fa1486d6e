namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// A source of captured frames (a camera, a capture card, a shared screen): each reader made
    /// from it receives the frames as they arrive.
    /// </summary>
    public interface ICaptureFrameSource
    {
        ICaptureFrameReader CreateReader();
    }
}
