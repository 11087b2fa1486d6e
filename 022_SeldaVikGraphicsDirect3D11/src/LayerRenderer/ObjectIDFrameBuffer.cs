/*
 * Owns an offscreen target pair of equal size: a color texture in a caller-given format and an
 * R32_UInt object texture, sharing one 24-bit depth, 8-bit stencil buffer. The constructor builds
 * render and read views for each and three frame-buffer views over them: both colors with depth,
 * depth only, and both colors without depth. BeginPass or BeginDepthPass pushes one of these onto
 * the graphics context and may clear it, and EndPass pops it, so each begin needs exactly one
 * matching end. Dispose releases the views, the depth stencil and both targets.
 */
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    using SharpDX;
    using SharpDX.DXGI;

    using SeldaVik.Core;
    using Utilities = SeldaVik.Core.Utilities;

    public class ObjectIDFrameBuffer : System.IDisposable
    {
        /// <summary>
        /// Frame-buffer views are built once in the constructor and reused by every pass.
        /// </summary>
        private FrameBufferView frameBuffer;
        private FrameBufferView noDepthFrameBuffer;
        private FrameBufferView depthOnlyFrameBuffer;
        private RenderTarget2d colorRenderTarget;
        private Texture2dRenderView colorRenderView;
        private Texture2dReadView colorReadView;
        private RenderTarget2d objectRenderTarget;
        private Texture2dRenderView objectRenderView;
        private Texture2dReadView objectReadView;
        private DepthStencil2d depthStencil;
        private Texture2dDepthView depthView;
        private Texture2dReadView depthReadView;
        private Texture2dReadView stencilReadView;
        private Texture2dDepthView readOnlyDepthView;

        public Texture2dReadView ColorReadView
        {
            get { return this.colorReadView; }
        }

        public Texture2dRenderView ColorRenderView
        {
            get
            {
                return this.colorRenderView;
            }
        }

        public Texture2dReadView ObjectReadView
        {
            get
            {
                return this.objectReadView;
            }
        }

        public Texture2dRenderView ObjectRenderView
        {
            get
            {
                return this.objectRenderView;
            }
        }

        public Texture2dDepthView DepthView
        {
            get
            {
                return this.depthView;
            }
        }

        public Texture2dReadView DepthReadView
        {
            get
            {
                return this.depthReadView;
            }
        }

        public Texture2dReadView StencilReadView
        {
            get
            {
                return this.stencilReadView;
            }
        }

        public Texture2dDepthView ReadonlyDepthView
        {
            get
            {
                return this.readOnlyDepthView;
            }
        }

        /// <summary>
        /// Both targets share this size; the format is that of the color target only, because the
        /// object target is always R32_UInt.
        /// </summary>
        public SharpDX.Size2 Size
        {
            get
            {
                return this.colorRenderTarget.Size;
            }
        }

        public SharpDX.DXGI.Format Format
        {
            get
            {
                return this.colorRenderTarget.Format;
            }
        }

        /// <summary>
        /// When allowDepthRead is false, depth and stencil are write-only, and DepthReadView,
        /// StencilReadView and ReadonlyDepthView stay null.
        /// </summary>
        public ObjectIDFrameBuffer(Direct3D11GraphicsDevice graphicsDevice, SharpDX.Size2 targetSize, bool allowDepthRead, SharpDX.DXGI.Format format)
        {
            this.colorRenderTarget = Direct3D11.RenderTarget2d.SingleMip(graphicsDevice, targetSize, format, false);
            this.colorRenderView = this.colorRenderTarget.AcquireRenderView();
            this.colorReadView = this.colorRenderTarget.AcquireReadView();
            // The object target ignores the format argument and always stores one 32-bit unsigned
            // integer per pixel.
            this.objectRenderTarget = Direct3D11.RenderTarget2d.SingleMip(graphicsDevice, targetSize, SharpDX.DXGI.Format.R32_UInt, false);
            this.objectRenderView = this.objectRenderTarget.AcquireRenderView();
            this.objectReadView = this.objectRenderTarget.AcquireReadView();

            if (allowDepthRead)
            {
                // A typeless depth format lets the same buffer be bound both for depth testing and
                // as shader-readable views; it is created from the color target.
                this.depthStencil = Direct3D11.DepthStencil2d.FromTextureReadWrite(this.colorRenderTarget, graphicsDevice.ResourceFactory.ResourceTracker, TypelessDepthFormat.d24s8);
                // R24_UNorm_X8_Typeless exposes the 24 depth bits and ignores the stencil byte.
                this.depthReadView = this.depthStencil.AcquireReadView(SharpDX.DXGI.Format.R24_UNorm_X8_Typeless);
            }
            else
            {
                this.depthStencil = Direct3D11.DepthStencil2d.FromTextureWriteOnly(this.colorRenderTarget, graphicsDevice.ResourceFactory.ResourceTracker, DepthFormat.d24s8);
            }

            this.depthView = this.depthStencil.AcquireDepthView();

            if (allowDepthRead)
            {
                // X24_Typeless_G8_UInt exposes the 8 stencil bits, the counterpart of the depth
                // read view above.
                this.stencilReadView = this.depthStencil.AcquireReadView(SharpDX.DXGI.Format.X24_Typeless_G8_UInt);
                this.readOnlyDepthView = this.depthStencil.AcquireReadonlyDepthView();
            }

            // Color is listed before object, so the two occupy the first and second render-target
            // positions in that order.
            frameBuffer = Direct3D11.FrameBufferView.FromDepthAndRenderViews(this.depthView, new[] { this.colorRenderView, this.objectRenderView });
            depthOnlyFrameBuffer = new FrameBufferView(depthView);
            noDepthFrameBuffer = Direct3D11.FrameBufferView.FromRenderViews(new[] { colorRenderView, objectRenderView });
        }

        /// <summary>
        /// Clearing is opt-in: a null clearColor keeps both color and object contents, and a
        /// non-null one also resets the object target to Color4.Black. A null clearDepthValue keeps
        /// depth and stencil; otherwise stencil is reset to 0 along with depth.
        /// </summary>
        public void BeginPass(Direct3D11GraphicsContext graphicsContext, Color4? clearColor, float? clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(this.frameBuffer);

            if (clearColor != null)
            {
                graphicsContext.ClearRenderTarget(colorRenderView, clearColor.Value);
                graphicsContext.ClearRenderTarget(objectRenderView, Color4.Black);
            }

            if (clearDepthValue != null)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, stencil: 0);
            }
        }

        /// <summary>
        /// Binds only the depth buffer, with no color targets, for depth-only rendering.
        /// </summary>
        public void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, float? clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(this.depthOnlyFrameBuffer);

            if (clearDepthValue != null)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, stencil: 0);
            }
        }

        /// <summary>
        /// Pops whatever frame buffer was pushed last, so it must follow one BeginPass or
        /// BeginDepthPass.
        /// </summary>
        public void EndPass(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.PopFrameBuffer();
        }

        /// <summary>
        /// The read-only depth view is released here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref depthReadView);
            Utilities.SafeDispose(ref depthView);
            Utilities.SafeDispose(ref readOnlyDepthView);
            Utilities.SafeDispose(ref depthStencil);
            Utilities.SafeDispose(ref stencilReadView);

            // Color views are released before colorRenderTarget, the texture the depth stencil was
            // also created from.
            Utilities.SafeDispose(ref colorRenderView);
            Utilities.SafeDispose(ref colorReadView);
            Utilities.SafeDispose(ref colorRenderTarget);

            Utilities.SafeDispose(ref objectReadView);
            Utilities.SafeDispose(ref objectRenderTarget);
            Utilities.SafeDispose(ref objectRenderView);
        }
    }
}
