/*
 * Renders layers into a texture array render target. It returns a read view of the whole array
 * and, through an out parameter, one read view per slice. The target's views are kept across calls
 * and rebuilt only when format, width, height, slice count or the mip-chain choice change. Each
 * call queues a prepare command that attaches, sizes, optionally clears and pushes the frame
 * buffer, then the layers' commands, then an end command that pops the frame buffer and optionally
 * builds mips. The push and pop must stay paired.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;
using System;
using SeldaVik.Core;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class TextureArrayRenderer: IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        /// <summary>
        /// These are only released here; they are never handed out.
        /// </summary>
        private Texture2dRenderView[] slicesRenderViews;
        /// <summary>
        /// The same Spread instance is returned from every call and refilled when resources are
        /// recreated.
        /// </summary>
        private Spread<Texture2dReadView> slicesReadViews = new Spread<Texture2dReadView>();
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;
        private FrameBufferView frameBuffer;

        public TextureArrayRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }


        [Operator()]
        [Metadata("flt.library.graphics.direct3d11.renderers.texturearrayrenderer", "RenderTextureArray", "Direct3D11",  SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        
        public Texture2dReadView Render(
                [Order(2)] out Spread<Texture2dReadView> sliceViews
                , Spread<RenderLayerItem> renderLayers
                , Color4 clearColor
                , bool doClear = true
                , int width = 1280
                , int height = 720
                ,int sliceCount = 8
                , Format format = Format.R8G8B8A8_UNorm
                , bool generateMipChain = false
            )
        {
            // Whether the current target has mips is inferred from its level count. For example,
            // an existing single-level target with generateMipChain now true gives false != true,
            // which forces a rebuild.
            bool mipChainUsed = (readView != null) ? readView.MipLevels > 1 : false;
            if (readView != null)
            {
                if (readView.Format != format || readView.Size.Width != width || readView.Size.Height != height || readView.ArraySize != sliceCount || mipChainUsed != generateMipChain)
                {
                    ReleaseResources();
                }
            }

            if (readView == null)
            {
                // The render target object itself is disposed at the end of this block; only the
                // views acquired from it are kept in fields.
                using (var rendertarget = this.graphicsDevice.ResourceFactory.CreateRenderTargetArray(new SharpDX.Size2(width, height), sliceCount, format, generateMipChain))
                {
                    readView = rendertarget.AcquireReadView();
                    renderView = rendertarget.AcquireRenderView();
                    slicesRenderViews = rendertarget.GetIndividualSliceRenderViews();
                    this.slicesReadViews.AssignFrom( rendertarget.GetIndividualSliceReadViews());
                    // The frame buffer wraps the array render view and is pushed and popped by the
                    // queued commands.
                    frameBuffer = new FrameBufferView(renderView);
                }
            }

            // The render view is set immediately so the layers rendered below see the array target
            // while building their commands.
            layerContext.RenderView = renderView;

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Render Texture Array - Prepare"
                , ctx =>
                {
                    layerContext.AttachBuffers(ctx);
                    layerContext.SetFrameBufferSize(ctx, new SharpDX.Size2(width, height));
                    // Clearing happens before the push, covering the whole array view rather than
                    // a single slice.
                    if (doClear && this.renderView != null)
                    {
                        layerContext.GraphicsContext.ClearRenderTarget(renderView, clearColor);
                    }
                    layerContext.GraphicsContext.PushFrameBuffer(this.frameBuffer);

                }
            );

            // The layers' commands land between prepare and end, so they draw into the pushed
            // frame buffer.
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Render Texture Array - End"
                , ctx =>
                {
                    // This pops the frame buffer pushed in prepare. Mips are built afterwards so
                    // they come from this frame's finished content.
                    ctx.PopFrameBuffer();
                    if (generateMipChain)
                    {
                        ctx.BuildMipChain(readView);
                    }
                }
            );

            sliceViews = this.slicesReadViews;
            
            return readView;
        }

        /// <summary>
        /// Render relies on readView being null afterwards to decide that the target must be
        /// recreated.
        /// </summary>
        void ReleaseResources()
        {
            // Per-slice read views are released through the Spread's backing buffer, since the
            // Spread object itself is kept and reused.
            Core.Utilities.SafeDisposeAll(this.slicesReadViews.Buffer);
            Core.Utilities.SafeDisposeAll(this.slicesRenderViews);
            Core.Utilities.SafeDispose(ref renderView);
            Core.Utilities.SafeDispose(ref readView);
            // The frame buffer is only a wrapper around renderView, so it is dropped here rather
            // than disposed.
            frameBuffer = null;
        }

        public void Dispose()
        {
            this.ReleaseResources();
            Core.Utilities.SafeDispose(ref layerContext);
        }
    }


}
