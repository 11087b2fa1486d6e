using System;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Registered under the name "swapchain".
    /// </summary>
    [SeldaVik.Core.Attributes.NameAttribute("swapchain")]
    public interface ISwapChainControlState
    {
        /// <summary>
        /// Gets the framebuffer associated with the current control.
        /// </summary>
        FrameBufferView FrameBuffer { get; }

        /// <summary>
        /// A Direct2D compatible surface onto the view
        /// </summary>
        SharpDX.Direct2D1.Bitmap1 RenderBitmap { get; }

        /// <summary>
        /// Gets the platform-specific window handle for the associated control.
        /// </summary>
        IntPtr ControlHandle { get; }


        /// <summary>
        /// Raised around presentation so work can be attached before and after the frame is shown.
        /// </summary>
        event EventHandler Presenting;
        event EventHandler Presented;
    }
}
