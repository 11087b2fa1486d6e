/*
 * Gates a set of layers behind a boolean. Enabled stores the flag and the layers and returns a
 * group bound to Apply, which renders the layers only when the flag is set.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RenderEnabledLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Read by Apply when the group runs, so the value from the latest Enabled call applies.
        /// </summary>
        bool enabled;
        Spread<RenderLayerItem> parentLayers;
        public RenderEnabledLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }
        [Metadata("flt.library.graphics.direct3d11.layers.enabled", "Enabled", "Direct3D11",
           SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Enabled([Order(500000)] bool enabled, Spread<RenderLayerItem> parentLayers)
        {
            this.enabled = enabled;
            this.parentLayers = parentLayers;
            return RenderLayerItem.Group("Enabled", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // When disabled, or when no layers are connected, the group renders nothing and leaves
            // the context untouched.
            if (enabled)
            {
                if (this.parentLayers is null)
                {
                    return;
                }
                this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            }
        }
    }
}
