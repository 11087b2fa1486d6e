using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace EvveTo.PostProcessing
{
    /// <summary>
    /// Reads the current target and renders into a new one, made in the result's format.
    /// </summary>
    public delegate void NewTargetPostProcessorDelegate(RenderContext context, IDxTexture2D source, DX11RenderTarget2D target);
}
