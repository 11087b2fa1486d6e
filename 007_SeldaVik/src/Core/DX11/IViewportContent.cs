namespace SeldaVik.Core.DX11
{
    using FeralTic.DX11;
    using SeldaVik.Runtime.Graph;
    using SharpDX;

    /// <summary>
    /// Content able to draw on a defined portion of a control
    /// </summary>
    public interface IViewportContent : IContent
    {
        /// <summary>
        /// Draw the content on a defined portion of a control
        /// </summary>
        /// <param name="device"></param>
        /// <param name="context"></param>
        /// <param name="viewport"></param>
        void Draw(RenderDevice device, RenderContext context, ViewportF viewport);
    }
}
