/*
 * Renders a set of layers with an opacity pushed on the layer context and popped afterwards, so
 * the value covers only those layers. Do stores its inputs and returns a command bound to Apply,
 * which reads the latest stored values when it runs.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class OpacityLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<RenderLayerItem> parentLayers;
        private float opacity;
        private OpacityOperationMode mode;
        public OpacityLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.opacity", "Opacity", "Direct3D11",
           SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers, 
            float opacity = 1, OpacityOperationMode mode = OpacityOperationMode.Multiply)
        {
            this.parentLayers = parentLayers;
            this.opacity = opacity;
            this.mode = mode;
            return RenderLayerItem.Command("Layer Opacity", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // The push and the pop bracket the render, so the context returns to the outer opacity
            // for anything rendered after this layer.
            layerContext.PushOpacity(layerContext.GraphicsContext, opacity, mode);
            parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            layerContext.PopOpacity(layerContext.GraphicsContext);
        }
    }
}
