/*
 * Tessellation stage for Direct3D 11: it supplies the primitive topology and the hull and domain
 * shaders, sets up and cleans up on a graphics context, and applies per-draw state through a
 * render index.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface IDirect3D11Tesselator
    {
        bool Enabled { get; }
        PrimitiveTopology Topology { get; }
        HullShaderResource HullShader { get; }
        DomainShaderResource DomainShader { get; }
        void Setup(Direct3D11GraphicsContext graphicsContext);
        void Clean(Direct3D11GraphicsContext graphicsContext);
        void Apply(Direct3D11GraphicsContext graphicsContext, int renderIndex);
    }
}
