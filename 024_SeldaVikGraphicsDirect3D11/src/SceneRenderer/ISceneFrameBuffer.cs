/*
 * Frame buffer for scene passes: a depth-only pass or a full pass begins with optional, nullable
 * clear values and closes with EndPass.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface ISceneFrameBuffer
    {
        void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, float? clearDepthValue);
        void BeginPass(Direct3D11GraphicsContext graphicsContext, Color4? clearColor, float? clearDepthValue);
        void EndPass(Direct3D11GraphicsContext graphicsContext);
    }
}
