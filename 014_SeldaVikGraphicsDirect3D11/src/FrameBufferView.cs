/*
 * Gathers what one pass binds to the output merger and rasterizer: an optional depth-stencil view,
 * up to eight render target views, a viewport and a scissor rectangle. Factories and constructors
 * take the viewport and scissor from a view's size or from a given size or viewport. Attach binds
 * everything to a device context. Clone and the With methods return changed copies, while SetSize
 * and the setters change the instance in place.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SeldaVik.Core.Collections;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class FrameBufferView
    {
        const int MaxRenderTargets = 8;

        SharpDX.ViewportF viewport;
        SharpDX.Rectangle scissorRectangle;

        SharpDX.Direct3D11.DepthStencilView depthView;
        /// <summary>
        /// Always eight slots; unused ones stay null and are passed to Attach as well, leaving
        /// those outputs unbound.
        /// </summary>
        SharpDX.Direct3D11.RenderTargetView[] renderViews = new RenderTargetView[MaxRenderTargets];

        /// <summary>
        /// Used by the factories, which fill the fields through object initialisers.
        /// </summary>
        FrameBufferView()
        {
        }
    
        /// <summary>
        /// Returns the internal array itself, so writing a slot changes this view.
        /// </summary>
        public RenderTargetView[] RenderTargets
        {
            get { return renderViews; }
        }

        public DepthStencilView DepthView
        {
            get { return depthView; }
            set { depthView = value; }
        }

        public SharpDX.ViewportF Viewport
        {
            get { return viewport; }
            set { viewport = value; }
        }

        /// <summary>
        /// Depth only, with no render targets; viewport and scissor cover the whole depth view.
        /// </summary>
        public FrameBufferView(Texture2dDepthView depthView)
        {
            this.depthView = (DepthStencilView)depthView;
            this.viewport = new ViewportF(0, 0, depthView.Size.Width, depthView.Size.Height);
            this.scissorRectangle = new Rectangle(0, 0, depthView.Size.Width, depthView.Size.Height);
        }

        /// <summary>
        /// A new 1x1 instance with no views on every access, so changes to one never affect the
        /// next.
        /// </summary>
        public static FrameBufferView Null
        {
            get
            {
                return new FrameBufferView()
                {
                    viewport = new SharpDX.ViewportF(0f, 0f, 1f, 1f), 
                    scissorRectangle = new Rectangle(0, 0, 1, 1)
                };
            }
        }

        /// <summary>
        /// The scissor is the viewport's bounds cast to a Rectangle.
        /// </summary>
        public static FrameBufferView ViewportOnly(ref SharpDX.ViewportF viewport)
        {
            return new FrameBufferView()
                {
                    viewport = viewport,
                    scissorRectangle = (Rectangle)viewport.Bounds
                };
        }

        public static FrameBufferView FromRenderViews(params Texture2dRenderView[] renderViews)
        {
            // Size comes from the first view only; an empty array throws IndexOutOfRangeException.
            var size = renderViews[0].Size;

            var view = new FrameBufferView()
            {
                depthView = null,
                viewport = new ViewportF(0, 0, size.Width, size.Height),
                scissorRectangle = new Rectangle(0, 0, size.Width, size.Height)
            };

            // i holds the limit and j walks the slots, so views past the eighth are dropped; ten
            // views keep the first eight.
            for (int i = Math.Min(renderViews.Length, FrameBufferView.MaxRenderTargets), j = 0; j < i; j++)
            {
                view.renderViews[j] = (RenderTargetView)renderViews[j];
            }

            return view;
        }

        public static FrameBufferView FromDepthAndRenderViews(Texture2dDepthView depthView, params Texture2dRenderView[] renderViews)
        {
            // Viewport and scissor follow the depth view's size, not the render views' sizes.
            var size = depthView.Size;

            var view = new FrameBufferView()
            {
                depthView = (DepthStencilView)depthView,
                viewport = new ViewportF(0, 0, size.Width, size.Height),
                scissorRectangle = new Rectangle(0, 0, size.Width, size.Height)
            };

            for (int i = Math.Min(renderViews.Length, FrameBufferView.MaxRenderTargets), j = 0; j < i; j++)
            {
                view.renderViews[j] = (RenderTargetView)renderViews[j];
            }

            return view;
        }

        public FrameBufferView(Texture2dRenderView renderView)
        {
            this.renderViews[0] = (RenderTargetView)renderView;
            this.viewport = new ViewportF(0, 0, renderView.Size.Width, renderView.Size.Height);
            this.scissorRectangle = new Rectangle(0, 0, renderView.Size.Width, renderView.Size.Height);
        }

        public FrameBufferView(Texture3dRenderView renderView)
        {
            this.renderViews[0] = (RenderTargetView)renderView;
            this.viewport = new ViewportF(0, 0, renderView.Size.X, renderView.Size.Y);
            this.scissorRectangle = new Rectangle(0, 0, renderView.Size.X, renderView.Size.Y);
        }

        /// <summary>
        /// The scissor starts at 0,0 whatever the viewport offset: a 200x100 viewport at (100, 50)
        /// gets scissor (0, 0, 200, 100).
        /// </summary>
        public FrameBufferView(Texture2dRenderView renderView, ViewportF viewport)
        {
            this.renderViews[0] = (RenderTargetView)renderView;
            this.viewport = viewport;
            this.scissorRectangle = new Rectangle(0, 0, (int)viewport.Width, (int)viewport.Height);
        }

        public FrameBufferView(Texture2dRenderView renderView, Texture2dDepthView depthView)
        {
            this.depthView = (DepthStencilView)depthView;
            this.renderViews[0] = (RenderTargetView)renderView;
            this.viewport = new ViewportF(0, 0, renderView.Size.Width, renderView.Size.Height);
            this.scissorRectangle = new Rectangle(0, 0, renderView.Size.Width, renderView.Size.Height);
        }

        /// <summary>
        /// Sets the depth range to 0..1 explicitly; no views are bound.
        /// </summary>
        public FrameBufferView(Size2 size)
        {
            this.viewport = new ViewportF(0f, 0f, (float)size.Width, (float)size.Height, 0f, 1f);
            this.scissorRectangle = new Rectangle((int)this.viewport.X, (int)this.viewport.Y, (int)this.viewport.Width, (int)this.viewport.Height);
        }

        /// <summary>
        /// Casting to int truncates, so a viewport at X 0.5 gives a scissor starting at 0.
        /// </summary>
        public FrameBufferView(SharpDX.ViewportF viewport)
        {
            this.viewport = viewport;
            this.scissorRectangle = new Rectangle((int)this.viewport.X, (int)this.viewport.Y, (int)this.viewport.Width, (int)this.viewport.Height);
        }

        public void Attach(SharpDX.Direct3D11.DeviceContext deviceContext)
        {
            // The scissor rectangle takes effect only when the bound rasterizer state enables
            // scissoring.
            deviceContext.OutputMerger.SetRenderTargets(depthView, renderViews);
            deviceContext.Rasterizer.SetViewport(viewport);
            deviceContext.Rasterizer.SetScissorRectangles(scissorRectangle);
        }

        public void SetSize(Size2 renderSize)
        {
            this.SetSize(renderSize.Width, renderSize.Height);
        }

        /// <summary>
        /// Only width and height change; the origins stay. Because FrameBuffer returns the same
        /// preset instances each time, resizing one changes it for every caller.
        /// </summary>
        public void SetSize(int width, int height)
        {
            this.viewport.Width = (float)width;
            this.viewport.Height = (float)height;
            this.scissorRectangle.Width = width;
            this.scissorRectangle.Height = height;
        }

        /// <summary>
        /// renderViews is copied to a new array, so setting slots on the clone leaves the original
        /// unchanged, though both reference the same view objects.
        /// </summary>
        public FrameBufferView Clone()
        {
            return new FrameBufferView()
            {
                depthView = this.depthView,
                renderViews = this.renderViews.ToArray(),
                scissorRectangle = scissorRectangle,
                viewport = viewport
            };
        }

        /// <summary>
        /// The scissor is kept from the original and not recomputed from the new viewport.
        /// </summary>
        public FrameBufferView WithCustomViewport(ViewportF viewport)
        {
            var view = this.Clone();
            view.viewport = viewport;
            return view;
        }

        /// <summary>
        /// Render views, viewport and scissor are kept; only the depth view is replaced.
        /// </summary>
        public FrameBufferView WithDepthBuffer(Texture2dDepthView depthView)
        {
            var view = this.Clone();
            view.depthView = (DepthStencilView)depthView;
            return view;
        }
    }
}
