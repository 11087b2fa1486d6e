/*
 * Defines the callback signature for rendering one layer, given only its RenderLayerContext.
 */
using SharpDX.Direct3D11;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public delegate void RenderLayerDelegate(RenderLayerContext context);
}
