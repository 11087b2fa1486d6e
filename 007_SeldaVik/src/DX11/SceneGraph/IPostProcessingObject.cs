/*
 * Post effect with DefferedOnly, Enabled and ApplyInPlace flags; it registers with processor
 * settings and applies, returning a render target.
 */
using FeralTic.DX11.Resources;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IPostProcessingObject
    {
        Boolean DefferedOnly { get; }
        Boolean Enabled { get; }

        Boolean ApplyInPlace { get; }

        void Register(PostProcessorSettings settings);

        DX11RenderTarget2D Apply(PostProcessorSettings settings);
    }
}
