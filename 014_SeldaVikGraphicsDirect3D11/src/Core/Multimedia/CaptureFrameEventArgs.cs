using System;

namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// A captured frame, as an image in memory.
    /// </summary>
    public class CaptureFrameEventArgs : EventArgs
    {
        private readonly IImage image;

        public CaptureFrameEventArgs(IImage image)
        {
            this.image = image;
        }

        public IImage Image => image;
    }
}
