/*
 * Per-object render switches for wireframe, face culling and frustum culling, plus stencil
 * material options.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public struct ObjectRenderOptions
    {
        public bool WireFrame;
        public bool DisableFaceCulling;
        public bool DisableFrustumCulling;
        public StencilMaterialOptions StencilOptions;

    }
}
