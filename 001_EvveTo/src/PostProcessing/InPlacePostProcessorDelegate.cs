using FeralTic.DX11;

namespace EvveTo.PostProcessing
{
    /// <summary>
    /// Renders into the current target.
    /// </summary>
    public delegate void InPlacePostProcessorDelegate(RenderContext context, IDxTexture2D target);
}
