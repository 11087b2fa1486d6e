/*
 * Pixel material for Direct3D 11: it chooses a pixel shader from the vertex source result, passed
 * by reference, and the render phase, with Prepare and Clean around a layer context.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface IDirect3D11PixelMaterial : IPixelMaterial
    {
        PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase);
        void Prepare(RenderLayerContext layerContext);
        void Clean(RenderLayerContext layerContext);
    }
}
