/*
 * Holds one single-mip RGBA8 render target and draws a full-screen triangle into it with whatever
 * shaders and bindings the caller has already set. SetProperties must run before Clear or Apply,
 * since it creates the views and the frame buffer, and it recreates them only when the size
 * changes. Apply pushes the frame buffer and a render state, optionally clears, draws three
 * vertices and pops both again.
 */
using System;
using System.Runtime.CompilerServices;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using Rendertarget2dExtensionMethods = SeldaVik.Graphics.Direct3D11.Rendertarget2dExtensionMethods;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using Utilities = SeldaVik.Core.Utilities;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class SinglePassEffectHolder : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private Texture2dRenderView renderView;

        private Texture2dReadView readView;

        /// <summary>
        /// Wraps renderView and is rebuilt together with it in SetProperties.
        /// </summary>
        private FrameBufferView frameBuffer;

        private RenderState renderState;

        /// <summary>
        /// Set by SetProperties; when null, Apply falls back to the Solid2d preset state fetched in
        /// the constructor.
        /// </summary>
        private RenderState customRenderState;

        /// <summary>
        /// When null, Apply skips clearing, so the draw lands on the previous contents of the
        /// target.
        /// </summary>
        private Color4? clearColor;

        public Texture2dReadView ReadView
        {
            get { return readView; }
        }


        public SinglePassEffectHolder(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d);
        }

        /// <summary>
        /// Clears at once on the given context, independent of ClearColor, which only takes effect
        /// inside Apply.
        /// </summary>
        public void Clear(Direct3D11GraphicsContext graphicsContext, Color4 color)
        {
            graphicsContext.ClearRenderTarget(renderView, ref color);
        }

        public Color4? ClearColor
        {
            set
            {
                clearColor = value;
            }
        }

        public void SetProperties(Size2 outputSize, RenderState customRenderState = null)
        {
            // Example: a 512x512 target followed by a 1024x512 request disposes both views here,
            // while an equal size keeps them.
            if (renderView != null && outputSize != renderView.Size)
            {
                renderView.Dispose();
                readView.Dispose();
                readView = null;
                renderView = null;
            }

            if (renderView == null)
            {
                using (var rt = RenderTarget2d.SingleMip(graphicsDevice, outputSize, Format.R8G8B8A8_UNorm, false))
                {
                    this.readView = rt.AcquireReadView();
                    this.renderView = rt.AcquireRenderView();
                    this.frameBuffer = new FrameBufferView(renderView);
                }
            }

            // Replaced on every call, so a call without a custom state brings back the default
            // Solid2d state.
            this.customRenderState = customRenderState;
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // No input layout is attached, so the vertex shader has to produce the three triangle
            // vertices on its own.
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.PushFrameBuffer(frameBuffer);

            if (clearColor != null)
            {
                graphicsContext.ClearRenderTarget(renderView, clearColor.Value);
            }

            if (customRenderState != null)
            {
                graphicsContext.PushState(customRenderState);
            }
            else
            {
                graphicsContext.PushState(renderState);
            }

            graphicsContext.DrawPoints(3, 0);

            graphicsContext.PopFrameBuffer();
            graphicsContext.PopState();
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref renderView);
        }
    }
}
