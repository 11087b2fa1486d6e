/*
 * Combines several spreads of render layers into one group layer. Group stores the spreads and
 * returns a group bound to Apply. Apply renders each spread in argument order through the device's
 * command encoder, using the same layer context.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Runtime.Attributes;
    using System;

    [ServiceImporter]
    public class RenderGroupLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// A params array that the latest Group call replaces; with no arguments it is empty, and
        /// Apply renders nothing.
        /// </summary>
        private Spread<RenderLayerItem>[] parentLayers;

        public RenderGroupLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.group", "Group", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Group(params Spread<RenderLayerItem>[] parentLayers)
        {
            this.parentLayers = parentLayers;

            return RenderLayerItem.Group("Group", this.Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // Argument order is render order, so earlier spreads enqueue their commands first.
            for (int i = 0; i < this.parentLayers.Length; i++)
            {
                this.parentLayers[i].RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            }
        }
    }
}
