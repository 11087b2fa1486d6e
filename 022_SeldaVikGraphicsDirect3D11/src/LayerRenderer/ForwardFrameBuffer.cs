/*
 * Owns the color and depth-stencil textures of a forward-rendered viewport, plus the views that
 * drawing and later passes use. When the sample count is above one, drawing goes to a multisampled
 * target, and EndPass resolves it into a single-sample target that ReadView reads. Otherwise
 * drawing goes straight to a single-sample target that also gets an unordered-access view.
 * BeginPass or BeginDepthPass pushes one of the prebuilt framebuffer combinations and can clear
 * it, and EndPass pops it. Dispose releases the textures and views.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    /// <summary>
    /// Defines a framebuffer for forward rendering viewport.
    /// </summary>
    public class ForwardFrameBuffer : System.IDisposable
    {
        /// <summary>
        /// Three framebuffer combinations share the same views: color with depth, color only, and
        /// depth only.
        /// </summary>
        private FrameBufferView frameBuffer;
        private FrameBufferView noDepthFrameBuffer;
        private FrameBufferView depthOnlyFrameBuffer;

        /// <summary>
        /// Non-null only when multisampling. EndPass uses this null check to decide whether to
        /// resolve.
        /// </summary>
        private RenderTarget2d renderTargetMsaa;
        private RenderTarget2d renderTarget;
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;
        private DepthStencil2d depthStencil;
        private Texture2dDepthView depthView;
        private Texture2dReadView depthReadView;
        private Texture2dReadView stencilReadView;
        private Texture2dDepthView readOnlyDepthView;
        /// <summary>
        /// Created only in the single-sample branch, so it stays null when multisampling.
        /// </summary>
        private Texture2dUnorderedView writeView;

        public Texture2dReadView ReadView => readView;

        public Texture2dRenderView RenderView => renderView;

        public Texture2dUnorderedView WriteView => writeView;

        public Texture2dDepthView DepthView => depthView;

        public Texture2dReadView DepthReadView => depthReadView;

        public Texture2dReadView StencilReadView => stencilReadView;

        public Texture2dDepthView ReadonlyDepthView => readOnlyDepthView;

        /// <summary>
        /// Size and Format come from renderTarget, which exists in both branches: with
        /// multisampling it is the resolve target.
        /// </summary>
        public Size2 Size => renderTarget.Size;

        public Format Format => renderTarget.Format;

        public MsaaSampleCount SampleCount { get; private set; }

        /// <summary>
        /// Creates framebuffer for forward rendering
        /// </summary>
        /// <param name="allowDepthRead">If disabled, Depth Read texture view is null</param>
        public ForwardFrameBuffer(Direct3D11GraphicsDevice graphicsDevice, Size2 targetSize,
            MsaaSampleCount sampleCount, bool allowDepthRead, Format format )
        {
            var tracker = graphicsDevice.ResourceFactory.ResourceTracker;

            if (sampleCount > MsaaSampleCount.One)
            {
                renderTargetMsaa = RenderTarget2d.WithMsaa(graphicsDevice, targetSize, sampleCount, format);
                // ReadView is taken from this resolve target and not from the multisampled
                // texture, so readers see only what EndPass has resolved.
                renderTarget = RenderTarget2d.MsaaResolveTarget(renderTargetMsaa, tracker);

                renderView = renderTargetMsaa.AcquireRenderView();
                readView = renderTarget.AcquireReadView();

                if (allowDepthRead)
                {
                    // The read-write typeless d24s8 depth can also be sampled. The
                    // R24_UNorm_X8_Typeless view reads the 24 depth bits as normalized values and
                    // ignores the 8 stencil bits.
                    depthStencil = DepthStencil2d.FromTextureReadWrite(renderTargetMsaa, tracker, TypelessDepthFormat.d24s8);
                    depthReadView = depthStencil.AcquireReadView(Format.R24_UNorm_X8_Typeless);
                }
                else
                {
                    depthStencil = DepthStencil2d.FromTextureWriteOnly(renderTargetMsaa, tracker, DepthFormat.d24s8);
                }

                depthView = depthStencil.AcquireDepthView();
                // In this branch the read-only depth view is acquired whether or not
                // allowDepthRead is set, and stencilReadView is never created, so it stays null.
                readOnlyDepthView = depthStencil.AcquireReadonlyDepthView();
            }
            else
            {
                renderTarget = RenderTarget2d.SingleMip(graphicsDevice, targetSize, format, true);
                renderView = renderTarget.AcquireRenderView();
                readView = renderTarget.AcquireReadView();
                writeView = renderTarget.AcquireUnorderedView(format);

                if (allowDepthRead)
                {
                    depthStencil = DepthStencil2d.FromTextureReadWrite(renderTarget, tracker, TypelessDepthFormat.d24s8);
                    depthReadView = depthStencil.AcquireReadView(Format.R24_UNorm_X8_Typeless);
                }
                else
                {
                    depthStencil = DepthStencil2d.FromTextureWriteOnly(renderTarget, tracker, DepthFormat.d24s8);
                }

                depthView = depthStencil.AcquireDepthView();

                // In the single-sample branch, the stencil read view and read-only depth view
                // exist only when depth reads are allowed. Otherwise both are null.
                if (allowDepthRead)
                {
                    // X24_Typeless_G8_UInt reads the 8 stencil bits as an unsigned integer and
                    // ignores the depth bits.
                    stencilReadView = depthStencil.AcquireReadView(Format.X24_Typeless_G8_UInt);
                    readOnlyDepthView = depthStencil.AcquireReadonlyDepthView();
                }
            }

            frameBuffer = FrameBufferView.FromDepthAndRenderViews(depthView, renderView);
            depthOnlyFrameBuffer = new FrameBufferView(depthView);
            noDepthFrameBuffer = new FrameBufferView(renderView);
            SampleCount = sampleCount;
        }

        /// <summary>
        /// A null clear value leaves that target's content as it is. For example, passing null
        /// depth keeps the depth written by an earlier BeginDepthPass.
        /// </summary>
        public void BeginPass(Direct3D11GraphicsContext graphicsContext, Color4? clearColor, float? clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(frameBuffer);

            if (clearColor!=null)
            {
                Color4 color = clearColor.Value;
                graphicsContext.ClearRenderTarget(renderView, ref color);
            }

            if (clearDepthValue!=null)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }

        public void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, float? clearDepthValue)
        {
            // No color target is bound here, so only depth is written until EndPass.
            graphicsContext.PushFrameBuffer(depthOnlyFrameBuffer);

            if (clearDepthValue != null)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }

        public void EndPass(Direct3D11GraphicsContext graphicsContext)
        {
            // With multisampling, the resolve copies the rendered samples into renderTarget. A
            // pass not closed by EndPass leaves ReadView showing older content.
            graphicsContext.PopFrameBuffer();

            if (renderTargetMsaa != null)
            {
                graphicsContext.ResolveMultisampledResource(renderTargetMsaa, renderTarget);
            }
        }

        /// <summary>
        /// Each field is passed by ref to SafeDispose.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderTargetMsaa);
            SeldaVik.Core.Utilities.SafeDispose(ref renderTarget);
            SeldaVik.Core.Utilities.SafeDispose(ref renderView);
            SeldaVik.Core.Utilities.SafeDispose(ref readView);
            SeldaVik.Core.Utilities.SafeDispose(ref depthStencil);
            SeldaVik.Core.Utilities.SafeDispose(ref depthReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref depthView);
            SeldaVik.Core.Utilities.SafeDispose(ref stencilReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref readOnlyDepthView);
            SeldaVik.Core.Utilities.SafeDispose(ref writeView);
        }
    }
}
