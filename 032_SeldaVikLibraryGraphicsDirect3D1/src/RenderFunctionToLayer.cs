/*
 * Runs render layers into a layer context and returns a RenderFunction. RenderToTexture attaches
 * the context's buffers, pushes a default camera, invokes every layer delegate immediately in
 * spread order, pops the camera, and hands back Render. The layers therefore draw during the
 * RenderToTexture call itself, not when the returned function is later invoked. The layer context
 * is created once in the constructor and reused on every call until Dispose releases it.
 */
using System;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RenderFunctionToLayer: IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Direct3D11GraphicsContext graphicsContext;
        private RenderLayerContext layerContext;
        /// <summary>
        /// Created once and pushed on every call, so all layers share the same default view.
        /// </summary>
        private Camera defaultCamera = new Camera();
        
        public RenderFunctionToLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            graphicsContext = graphicsDevice.GraphicsContext;
            layerContext = new RenderLayerContext(this.graphicsDevice, graphicsContext);
        }

        void Render(Direct3D11GraphicsContext graphicsContext)
        {

          
        }
        

        [Metadata("flt.library.graphics.direct3d11.renderers.renderFunction", 
            "RenderFunction", 
            "Direct3D11", 
            SubCategory = "RenderLayers", 
            Author = "daldetro", 
            Help = "")]
        [Operator(false)]
        public RenderFunction RenderToTexture(Spread<RenderLayerDelegate> renderLayers)
        {

            // The context's buffers must be attached before any layer draws into it.
            layerContext.AttachBuffers(graphicsContext);
            layerContext.PushCamera(graphicsContext, defaultCamera);

            // Each layer receives the same context, so camera and buffer state set above apply to
            // all of them.
            for (int i = 0; i < renderLayers.SliceCount; i++) renderLayers[i](layerContext);
            layerContext.PopCamera(graphicsContext);
          
            return Render;
            
        }

        public void Dispose()
        {
            // The null check and reset make a second Dispose call do nothing.
            if(layerContext!=null)
            {
                layerContext.Dispose();
                layerContext = null;
            }
        }
    }
}
