using System;

namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// Reads the frames of a capture source: FrameReceived is raised for each frame, on the
    /// reader's own thread. Disposing it stops the reading.
    /// </summary>
    public interface ICaptureFrameReader : IDisposable
    {
        event EventHandler<CaptureFrameEventArgs> FrameReceived;
    }
}
