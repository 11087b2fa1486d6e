/*
 * Creates and owns the GPU resources that a FrameBufferDescription asks for: an optional
 * depth-stencil texture with its write, read-only and shader-read views, and one render target for
 * each listed colour format. The constructor makes the depth resources first, then the colour
 * targets, then bundles their views into three FrameBufferView presets: full write, depth-only,
 * and read-only depth with colour. ClearDepth and ClearTargets act through a
 * Direct3D11GraphicsContext on the stored views. Dispose releases the views, the depth texture and
 * the render targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class FrameBuffer : IDisposable
    {
        /// <summary>
        /// Kept as the caller's instance; Description returns this same object.
        /// </summary>
        private readonly FrameBufferDescription description;

        /// <summary>
        /// Stays null when the description has no DepthFormat, and so do the four views below it.
        /// </summary>
        private DepthStencil2d depthStencil;
        private Texture2dDepthView depthStencilWriteView;
        private Texture2dReadView depthReadView;
        /// <summary>
        /// Set only when the depth format has a stencil part; otherwise it stays null even when
        /// depth exists.
        /// </summary>
        private Texture2dReadView stencilReadView;
        private Texture2dDepthView readOnlyDepthView;

        private FrameBufferView defaultFrameBuffer;
        private FrameBufferView depthOnlyFrameBuffer;
        private FrameBufferView readOnlyDepthFrameBuffer;

        /// <summary>
        /// One entry per RenderTargetFormats entry, in the same index order. All entries share
        /// RenderSize and MsaaSampleCount with the depth texture.
        /// </summary>
        private RenderTargetWithReadView[] renderTargets;

        public FrameBufferDescription Description { get { return description; } }

        public FrameBufferView WriteFrameBuffer { get { return defaultFrameBuffer; } }
        public FrameBufferView DepthOnlyFrameBuffer { get { return depthOnlyFrameBuffer; } }
        public FrameBufferView ReadOnlyDepthFrameBuffer { get { return readOnlyDepthFrameBuffer; } }

        public Texture2dDepthView DepthStencilWriteView { get { return depthStencilWriteView; } }
        public Texture2dDepthView ReadOnlyDepthStencilView { get { return readOnlyDepthView; } }

        public Texture2dReadView DepthReadView { get { return depthReadView; } }
        public Texture2dReadView StencilReadView { get { return stencilReadView; } }

        public IReadOnlyList<RenderTargetWithReadView> RenderTargets { get { return renderTargets; } }

        public FrameBuffer(Direct3D11GraphicsDevice graphicsDevice, FrameBufferDescription description)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            if (description == null) { throw new ArgumentNullException("description"); }

            this.description = description;

            // With no depth format, no depth views are made, and each preset below falls back to
            // its colour-only or viewport-only form.
            if (description.DepthFormat != null)
            {
                depthStencil = graphicsDevice.ResourceFactory.CreateDepthStencil(
                    description.RenderSize, 
                    description.DepthFormat.Value, 
                    description.MsaaSampleCount);

                depthStencilWriteView = depthStencil.AcquireDepthView();

                // Shader reads use a format derived from the depth format through
                // GetShaderViewFormat, not the depth format itself.
                depthReadView = depthStencil.AcquireReadView((SharpDX.DXGI.Format)description.DepthFormat.Value.GetShaderViewFormat());

                readOnlyDepthView = depthStencil.AcquireReadonlyDepthView();

                if (this.description.DepthFormat.Value.HasStencil())
                {
                    stencilReadView = depthStencil.AcquireReadView((SharpDX.DXGI.Format)description.DepthFormat.Value.GetStencilShaderViewFormat()); 
                }
            }

            // Zero formats give an empty array, so ClearTargets then does nothing.
            renderTargets = new RenderTargetWithReadView[description.RenderTargetFormats.Count];

            for (int i = 0; i < description.RenderTargetFormats.Count; i++)
            {
                // rt is disposed when the using block ends, so only what
                // RenderTargetWithReadView.FromRenderTarget keeps remains in renderTargets.
                using (var rt = graphicsDevice.ResourceFactory.CreateRenderTarget(
                    description.RenderSize,
                    description.RenderTargetFormats[i],
                    false,
                    description.MsaaSampleCount,
                    description.AreRtComputeVisible))
                {
                    renderTargets[i] = RenderTargetWithReadView.FromRenderTarget(rt, false);
                }
            }

            // With no depth write view this is a colour-only frame buffer.
            var renderViews = renderTargets.Select(r => r.RenderView).ToArray();
            // FromRenderViews takes its size from the first view, so a description with no depth
            // format needs at least one render target or this throws.
            defaultFrameBuffer = depthStencilWriteView != null
                ? FrameBufferView.FromDepthAndRenderViews(depthStencilWriteView, renderViews)
                : FrameBufferView.FromRenderViews(renderViews);

            // Binds no colour targets, for depth-only passes; with no depth it binds nothing and
            // only sets the viewport.
            depthOnlyFrameBuffer = depthStencilWriteView != null
                ? FrameBufferView.FromDepthAndRenderViews(depthStencilWriteView, new Texture2dRenderView[0])
                : new FrameBufferView(description.RenderSize);

            // Pairs the read-only depth view with the colour targets so depth can be tested and
            // sampled by shaders in the same pass; with no depth it holds the colour targets only.
            readOnlyDepthFrameBuffer = readOnlyDepthView != null
                ? FrameBufferView.FromDepthAndRenderViews(readOnlyDepthView, renderViews)
                : FrameBufferView.FromRenderViews(renderViews);
        }

        /// <summary>
        /// Clears depth and stencil together through the write view, which is null when the
        /// description has no DepthFormat.
        /// </summary>
        public void ClearDepth(Direct3D11GraphicsContext graphicsContext, float depthValue, byte stencilValue)
        {
            graphicsContext.ClearDepth(depthStencilWriteView, depthValue, stencilValue);
        }

        /// <summary>
        /// Every target is cleared to the same colour.
        /// </summary>
        public void ClearTargets(Direct3D11GraphicsContext graphicsContext, Color4 color)
        {
            for (int i = 0; i < renderTargets.Length; i++)
            {
                graphicsContext.ClearRenderTarget(renderTargets[i].RenderView, color);
            }
        }

        /// <summary>
        /// The three FrameBufferView presets are not disposed here; they still reference these
        /// views after this call.
        /// </summary>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref depthStencilWriteView);
            Core.Utilities.SafeDispose(ref depthReadView);
            Core.Utilities.SafeDispose(ref depthStencil);
            Core.Utilities.SafeDispose(ref stencilReadView);
            Core.Utilities.SafeDispose(ref readOnlyDepthView);
            Core.Utilities.SafeDisposeAll(renderTargets);
        }
    }
}
