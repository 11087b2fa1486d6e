/*
 * Holds two public flags, one for stencil writing and one for stencil-based light culling.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
public class DefferedRendererOptions {
	public bool EnableStencilWrite;
	public bool StencilLightCull;
}
}
