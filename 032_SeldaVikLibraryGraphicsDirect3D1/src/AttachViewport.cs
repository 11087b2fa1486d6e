/*
 * Renders a set of layers under a replacement Direct3D 11 viewport and puts the previous viewport
 * back afterwards. Do stores the layers, viewport and flag on the instance and returns a command
 * whose Apply reads them when it runs, so the last Do call wins.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using System;
using Viewport = SharpDX.ViewportF;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class AttachViewport
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<RenderLayerItem> parentLayers;
        private Viewport viewport;
        private bool enabled;
        public AttachViewport(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }
        [Metadata("flt.library.graphics.direct3d11.layers.attachviewport", "AttachViewport", "Direct3D11",
            SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers, Viewport viewport, bool enabled)
        {
            this.parentLayers = parentLayers;
            this.viewport = viewport;
            this.enabled = enabled;
            return RenderLayerItem.Command("Attach Viewport", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            DeviceContext dc = (DeviceContext)layerContext.GraphicsContext;
            // Saves the first bound viewport before any change; it is restored after the layers
            // render even when enabled is false.
            var curViewport = dc.Rasterizer.GetViewports<Viewport>()[0];
            // When disabled, the layers render with whatever viewport is already bound.
            if (this.enabled)
            {
                dc.Rasterizer.SetViewport(viewport);
            }
            parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            // Restoring here keeps the outer viewport in force for anything rendered after this
            // command.
            dc.Rasterizer.SetViewport(curViewport);
        }
    }
}
