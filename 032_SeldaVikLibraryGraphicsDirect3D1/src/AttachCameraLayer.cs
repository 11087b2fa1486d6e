/*
 * Wraps a set of render layers in a command that pushes a camera onto the layer context, renders
 * the layers, and then pops the camera again. Do only stores its inputs on the instance and
 * returns a command bound to Apply. Apply reads those fields when the command runs, so it uses
 * whatever the latest Do call stored.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class AttachCameraLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<RenderLayerItem> parentLayers;
        private Camera camera;
        /// <summary>
        /// Fallback used when defaultIfNull is set and no camera arrives; the same instance is
        /// reused across calls.
        /// </summary>
        Camera defaultCamera = new Camera();
        public AttachCameraLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }
        [Metadata("flt.library.graphics.direct3d11.layers.attachcamera", "AttachCamera", "Direct3D11",
             SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers, Camera camera, bool defaultIfNull)
        {
            this.parentLayers = parentLayers;
            this.camera = camera;
            // Without defaultIfNull a null camera stays null, and Apply then renders the layers
            // with no camera push at all.
            if (defaultIfNull)
            {
                this.camera = this.camera != null ? this.camera : defaultCamera;
            }
            return RenderLayerItem.Command("Attach Camera", Apply);
        }
        private void Apply(RenderLayerContext layerContext)
        {
            // The push and the pop are guarded by the same check on the same field, so the camera
            // stack stays balanced.
            if (this.camera != null)
            {
                layerContext.PushCamera(layerContext.GraphicsContext, this.camera);
            }
            parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            if (this.camera != null)
            {
                layerContext.PopCamera(layerContext.GraphicsContext);
            }
        }
    }
}
