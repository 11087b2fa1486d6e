/*
 * Lets Direct2D drawing delegates paint into the render view that the layer context currently
 * targets. Enabled stores the flag and the delegates and returns a group bound to Apply. Apply
 * wraps the target's texture surface in a Direct2D bitmap and runs each delegate with an immediate
 * renderer between Begin and End. It then re-applies the Direct3D frame buffer.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.DXGI;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class Direct2DRenderer
    {
        private Direct2DRenderContext d2dContext;
        private Direct3D11GraphicsDevice graphicsDevice;
        private ImmediateRenderer renderer;
        bool enabled;
        Spread<RenderDelegate> parentLayers;
        /// <summary>
        /// Bitmap over renderView's texture, cached and reused for as long as the context keeps the
        /// same render view.
        /// </summary>
        SharpDX.Direct2D1.Bitmap bitmap;
        Texture2dRenderView renderView;
        public Direct2DRenderer(Direct2DRenderContext d2dContext, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            this.d2dContext = d2dContext;
            this.renderer = new ImmediateRenderer(this.d2dContext);
        }
        [Metadata("flt.library.graphics.direct2d.layers.d2dcontext", "Direct2DRenderer", "Direct2D",
           SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Enabled([Order(500000)] bool enabled, Spread<RenderDelegate> parentLayers)
        {
            this.enabled = enabled;
            this.parentLayers = parentLayers;
            return RenderLayerItem.Group("Direct2d", Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            if (this.enabled && parentLayers is object)
            {
                if (this.bitmap is object)
                {
                    var sourceView = layerContext.RenderView;
                    // A different render view means the cached bitmap wraps the wrong texture, so
                    // it is disposed here and recreated below.
                    if (this.renderView != sourceView)
                    {
                        this.bitmap.Dispose();
                        bitmap = null;
                    }
                    renderView = sourceView;
                }
                renderView = layerContext.RenderView;
                if (this.bitmap is null)
                {
                    // The bitmap is created from the texture's DXGI surface in B8G8R8A8_UNorm
                    // format; the surface reference is released once the bitmap exists.
                    using (var surface = renderView.ParentTexture.QueryInterface<Surface>())
                    {
                        this.bitmap = this.d2dContext.CreateBitmap(surface,
                            Format.B8G8R8A8_UNorm, false);
                    }
                }
                renderer.Begin(bitmap);
                for (int i = 0; i < parentLayers.SliceCount; i++)
                {
                    // Null entries in the spread are skipped.
                    if (parentLayers[i] is object)
                    {
                        parentLayers[i](renderer);
                    }
                }
                renderer.End();
                // Re-binds the graphics context's current frame buffer after Direct2D drawing
                // ends, so later Direct3D layers render into it.
                graphicsDevice.GraphicsContext.ApplyCurrentFrameBuffer();
            }
        }
    }
}
