/*
 * Read-only pair of a depth-stencil target and the camera that a shadow map is rendered from, both
 * fixed at construction.
 */
using FeralTic.DX11.Resources;
using SharpDX;
namespace EvveTo.Modules.PostProcessing.Deffered
{
    public class ShadowMapRenderArgs
    {
        readonly DX11DepthStencil depth;
        readonly ICameraObject camera;

        public DX11DepthStencil DepthStencil { get { return depth; } }
        public ICameraObject Camera { get { return camera; } }

        public ShadowMapRenderArgs(DX11DepthStencil depth, ICameraObject camera)
        {
            this.depth = depth;
            this.camera = camera;
        }
    }
}
