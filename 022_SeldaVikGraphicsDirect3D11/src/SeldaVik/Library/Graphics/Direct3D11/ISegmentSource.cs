/*
 * Describes a source that reports an enabled flag, attaches to a layer context with or without
 * texturing, and draws into it.
 */
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public interface ISegmentSource
    {
        bool Enabled { get; }
        void Attach(RenderLayerContext layerContext, bool isTextured);
        void Draw(RenderLayerContext layerContext);
    }
}
