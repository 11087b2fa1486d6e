/*
 * Bokeh effect with an Enabled flag that takes settings, a depth blur texture and a depth-of-field
 * target, and returns a render target.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IBokehObject
    {
        Boolean Enabled { get; }

        DX11RenderTarget2D Apply(PostProcessorSettings settings, IDxTexture2D depthblur, DX11RenderTarget2D doftexture);
    }

    
}
