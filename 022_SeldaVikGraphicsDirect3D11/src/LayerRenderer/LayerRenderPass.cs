/*
 * Describes one render pass over a set of layers: the phase, target framebuffer, optional render
 * state and optional camera. Apply sets the phase, pushes the framebuffer, state and camera,
 * renders every active layer through the device's command encoder, and then pops what it pushed.
 * As a struct, a pass is copied whenever it is assigned or passed by value.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public struct LayerRenderPass
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private FrameBufferView frameBuffer;
        private RenderPhaseType renderPhaseType;
        private Camera camera;
        private Spread<RenderLayerItem> activeLayers;
        private RenderState renderState;

        /// <summary>
        /// camera and renderState may be null, and Apply then skips pushing and popping them.
        /// </summary>
        public LayerRenderPass(
            Direct3D11GraphicsDevice graphicsDevice,
            FrameBufferView frameBuffer, RenderPhaseType renderPhaseType,
            Camera camera, 
            Spread<RenderLayerItem> activeLayers,
            RenderState renderState)
        {
            this.frameBuffer = frameBuffer;
            this.renderPhaseType = renderPhaseType;
            this.camera = camera;
            this.activeLayers = activeLayers;
            this.renderState = renderState;
            this.graphicsDevice = graphicsDevice;
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext)
        {
            // The phase is not reset after Apply, so it stays on layerContext for whatever renders
            // next.
            layerContext.RenderPhase = renderPhaseType;
            layerContext.GraphicsContext.PushFrameBuffer(frameBuffer);

            if (renderState != null)
            {
                layerContext.GraphicsContext.PushState(renderState);
            }

            if (camera != null)
            {
                // The camera goes through the graphicsContext parameter, while the framebuffer and
                // state go through layerContext.GraphicsContext.
                layerContext.PushCamera(graphicsContext, camera);
            }

            // All layers render with the framebuffer, state and camera pushed above in effect.
            activeLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

            layerContext.GraphicsContext.PopFrameBuffer();

            if (renderState != null)
            {
                layerContext.GraphicsContext.PopState();
            }

            if (camera != null)
            {
                layerContext.PopCamera(graphicsContext);
            }
        }
    }
}
