namespace SeldaVik.Core.DX11
{
    using SharpDX;
    using System;

    /// <summary>
    /// Provides when a FlareNode content wants to change  its render size.
    /// </summary>
    public interface IRenderSizeSuggestion
    {
        /// <summary>
        /// Gets the suggested size in pixels of the content.
        /// </summary>
        /// <returns>Pixel Size of the content.</returns>
        Size2 GetRenderSize(int screenIndex);

        /// <summary>
        /// Occurs when the render size is changed.
        /// </summary>
        event EventHandler RenderSizeChanged;
    }
}
