/*
 * Builds a render-layer command that renders child layers through an orthographic camera with an
 * identity view, sized from the render view. Do only records its inputs in fields and returns a
 * command bound to Apply. Apply runs later with the layer context: it sets up the one reused
 * camera, pushes it, renders the children and pops it. Because the fields are shared, Apply uses
 * the values from the latest Do call.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using System;

    [ServiceImporter]
    public class AttachScreenCameraLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private Spread<RenderLayerItem> parentLayers;
        private float scale;
        private bool doAspect;
        private bool widthOtho;
        /// <summary>
        /// One camera instance is set up again on every Apply rather than created per frame.
        /// </summary>
        private Camera camera = new Camera();
        public AttachScreenCameraLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.screenCamera", "ScreenCamera", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers, float scale = 1, bool widthOtho = true, bool aspect = true)
        {
            // These values are read only when the returned command runs, so a later Do call
            // replaces them for commands that have not run yet.
            this.scale = scale;
            this.parentLayers = parentLayers;
            this.doAspect = aspect;
            this.widthOtho = widthOtho;
            return RenderLayerItem.Command("Attach Camera", this.Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // Reset to 1 on every run, so turning aspect off after it was on does not leave the
            // old ratio behind.
            this.camera.AspectRatio = 1f;
            if (doAspect)
            {
                this.camera.AspectRatio = (float)layerContext.RenderView.Size.Width / layerContext.RenderView.Size.Height;
            }

            this.camera.Orthographic = true;
            this.camera.SetCustomView(Matrix.Identity);
            // With widthOtho on, a 1920x1080 view and scale 2 give OrthoWidth 2 * 1920 / 1080 ≈
            // 3.56 and OrthoHeight 2; with it off, both are 2.
            this.camera.OrthoWidth = widthOtho ? this.scale * layerContext.RenderView.Size.Width / (float)layerContext.RenderView.Size.Height : this.scale;
            this.camera.OrthoHeight = this.scale;

            if (this.camera != null)
            {
                // This push and the pop below bracket the child rendering, so the camera applies
                // only to these children.
                layerContext.PushCamera(layerContext.GraphicsContext, this.camera);
            }

            this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);

            if (this.camera != null)
            {
                layerContext.PopCamera(layerContext.GraphicsContext);
            }
        }
    }
}
