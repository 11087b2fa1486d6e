namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Draws one render item with the renderer it is given.
    /// </summary>
    public delegate void RenderDelegate(ImmediateRenderer renderer);
}
