/*
 * Direct3D 11 vertex source whose Prepare receives the chosen pixel shader, so its setup can
 * depend on it; Clean takes only the layer context.
 */
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface IDirect3D11VertexSource : IVertexSource
    {
        void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader);
        void Clean(RenderLayerContext layerContext);
    }
}
