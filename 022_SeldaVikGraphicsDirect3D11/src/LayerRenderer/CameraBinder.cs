/*
 * Pushes a camera onto the layer context for the span between Begin and End, and End pops it
 * again. If a camera is supplied and both auto-aspect flags are set, Begin saves the camera's
 * aspect ratio and replaces it with width over height of the render size, and End writes the saved
 * value back. If no camera is supplied, an internal default camera is pushed instead, with that
 * ratio or with 1. Begin and End must be called in pairs, because End always pops.
 */
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public class CameraBinder
    {
        /// <summary>
        /// Set only when Begin overwrote a supplied camera's ratio, so End knows it has a value to
        /// restore.
        /// </summary>
        private bool restoreAspect;
        private Camera defaultCamera = new Camera();
        private float aspect = 1;

        public void Begin(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext, Camera camera, Size2 renderSize, bool autoAspect)
        {
            if (camera != null)
            {
                if (autoAspect && camera.AutoAspectRatio)
                {
                    // The previous ratio is stored, so End writes it back.
                    aspect = camera.AspectRatio;
                    // Width is cast to float before dividing, so 1920 by 1080 gives about 1.778
                    // and not the integer 1.
                    camera.AspectRatio = (float)renderSize.Width / renderSize.Height;

                    restoreAspect = true;
                }

                layerContext.PushCamera(graphicsContext, camera);
            }
            else
            {
                if (autoAspect)
                {
                    defaultCamera.AspectRatio = (float)renderSize.Width / renderSize.Height;
                }
                else
                {
                    // Without autoAspect the default camera gets a square ratio, whatever the
                    // render size.
                    defaultCamera.AspectRatio = 1.0f;
                }

                layerContext.PushCamera(graphicsContext, defaultCamera);
            }
        }

        public void End(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext, Camera camera)
        {
            // restoreAspect is reset once used, so a later pass that did not change the ratio
            // leaves it alone.
            if (camera != null && restoreAspect)
            {
                camera.AspectRatio = aspect;
                restoreAspect = false;
            }

            layerContext.PopCamera(graphicsContext);
        }
    }
}
