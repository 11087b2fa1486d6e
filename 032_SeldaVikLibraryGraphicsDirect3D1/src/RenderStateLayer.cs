/*
 * Renders child layers with a render state applied around them. SolidColor stores the children and
 * the state and returns a command bound to Apply. Apply pushes the state on the graphics context,
 * renders the children and pops the state again.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Runtime.Attributes;
    using System;

    [ServiceImporter]
    public class RenderStateLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private Spread<RenderLayerItem> parentLayers;
        /// <summary>
        /// May be null, in which case the children render with whatever state is already current.
        /// </summary>
        private RenderState renderState;

        public RenderStateLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.renderstate", "RenderState", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(Spread<RenderLayerItem> parentLayers, RenderState renderState)
        {
            this.parentLayers = parentLayers;
            this.renderState = renderState;

            return RenderLayerItem.Command("Render State", this.Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // The push and the pop use the same null check, so the state stack stays balanced: a
            // push happens only when a pop will follow.
            if (renderState != null)
            {
                layerContext.GraphicsContext.PushState(this.renderState);
            }

            // The children render while the pushed state is current.
            this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);

            if (renderState != null)
            {
                layerContext.GraphicsContext.PopState();
            }
        }
    }
}
