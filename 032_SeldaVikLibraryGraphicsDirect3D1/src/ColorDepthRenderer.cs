/*
 * Renders layers offscreen into two same-sized targets, an 8-bit RGBA colour target and a 32-bit
 * float target, and returns read views of both. Render2 calls Render, which rebuilds the targets
 * when the size changes. Render then queues work on the device's command encoder: a prepare
 * delegate that binds the frame buffer, pushes a camera and clears, then the layers' own commands,
 * then an end delegate that pops both. The delegates run later, so locals they capture carry state
 * from the prepare pass to the end pass. The targets persist across calls until the size changes
 * or Dispose runs.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Input;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ColorDepthRenderer : IDisposable
    {
        /// <summary>
        /// When set, the size of its attached control replaces the width and height inputs on every
        /// render.
        /// </summary>
        private IFlareControlState controlState;
        [EventSink]
        public IFlareControlState Control { set => controlState = value; }

        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        private RenderTargetWithReadView colorView;
        private RenderTargetWithReadView linearDepthView;
        private DepthBufferWithReadView depthBufferView;

        private FrameBufferView frameBuffer;

        

        /// <summary>
        /// Camera pushed when no camera is supplied; its aspect ratio is rewritten on every prepare
        /// pass.
        /// </summary>
        private Camera defaultCamera = new Camera();

        public ColorDepthRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }
        private void Render(
            Spread<RenderLayerItem> renderLayers,
            Color4 clearColor,
            int width,
            int height,
            bool autoAspect,
            Camera camera)
        {
            // For example, an attached control of 800 by 600 yields an 800x600 target, whatever
            // width and height were passed in.
            width = controlState != null ? (int)controlState.AttachedControl.Size.Width : width;
            height = controlState != null ? (int)controlState.AttachedControl.Size.Height : height;

            if (this.colorView != null)
            {
                // A size change releases the views, so the null check below rebuilds them at the
                // new size; equal sizes reuse them.
                if (this.colorView.ReadView.Size.Width != width || this.colorView.ReadView.Size.Height != height)
                {
                    ReleaseResources();
                }
            }
            if (this.colorView == null)
            {
                var textureSize = new Size2(width, height);
                // The using blocks dispose only the render targets created here; the read views
                // built from them are kept in fields.
                using (var colorRT = this.graphicsDevice.ResourceFactory.CreateRenderTarget(
                    textureSize,
                    Format.R8G8B8A8_UNorm,
                    false,
                    MsaaSampleCount.One))
                {
                    this.colorView = RenderTargetWithReadView.FromRenderTarget(colorRT, false);
                }
                using (var linearDepthRT = this.graphicsDevice.ResourceFactory.CreateRenderTarget(
                    textureSize,
                    Format.R32_Float,
                    false,
                    MsaaSampleCount.One))
                {
                    this.linearDepthView = RenderTargetWithReadView.FromRenderTarget(linearDepthRT, false);
                }
                using (var depthStencil = DepthStencil2d.FromTextureReadWrite(
                    colorView.ReadView.ParentTexture,
                    this.graphicsDevice.ResourceFactory.ResourceTracker,
                    TypelessDepthFormat.d24s8))
                {
                    this.depthBufferView = DepthBufferWithReadView.FromDepthStencil(depthStencil, DepthFormat.d24s8);
                }
                // The frame buffer binds the colour view as the first render view and the
                // linear-depth view as the second.
                this.frameBuffer = FrameBufferView.FromDepthAndRenderViews(depthBufferView.DepthView, new Texture2dRenderView[]
                {
                    this.colorView.RenderView,
                    this.linearDepthView.RenderView
                });
            }

            // These are captured by both queued delegates, so the prepare pass can hand the
            // camera's original aspect to the end pass.
            bool restoreAspect = false;
            float aspect = 1;
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Prepare texture Renderer", (ctx) =>
            {
                this.layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                layerContext.RenderView = colorView.RenderView;
                if (camera != null)
                {
                    // The aspect ratio is only overridden when both the input flag and the
                    // camera's own AutoAspectRatio are set. For example, 1280x720 sets 1280/720 ≈
                    // 1.778 and saves the previous ratio in aspect.
                    if (autoAspect && camera.AutoAspectRatio)
                    {
                        aspect = camera.AspectRatio;
                        camera.AspectRatio = width / (float)height;
                        restoreAspect = true;
                    }

                    layerContext.PushCamera(ctx, camera);
                }
                else
                {
                    // The default camera gets width/height when autoAspect is set, and exactly 1
                    // otherwise.
                    if (autoAspect)
                    {
                        defaultCamera.AspectRatio = width / (float)height;
                    }
                    else defaultCamera.AspectRatio = 1f;
                    layerContext.PushCamera(ctx, defaultCamera);
                }
                ctx.PushFrameBuffer(frameBuffer);
                // Depth is cleared to 1 and stencil to 0, the linear-depth target to all zeros,
                // and the colour target to clearColor.
                ctx.ClearDepth(depthBufferView.DepthView, 1f, 0);
                ctx.ClearRenderTarget(colorView.RenderView, clearColor);
                ctx.ClearRenderTarget(linearDepthView.RenderView, new Color4(0f, 0f, 0f, 0f));
            });
            this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
            // The layers are encoded between the two delegates, so their commands run with this
            // frame buffer and camera in place.
            renderLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            this.graphicsDevice.CommandEncoder.PopGroup();

            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("End Pass", (ctx) =>
            {
                ctx.PopFrameBuffer();
                // Whichever camera was pushed in the prepare pass is popped here.
                if (camera != null)
                {
                    layerContext.PopCamera(ctx);
                    // Restores the aspect ratio saved in the prepare pass, so the caller's camera
                    // keeps its own value after rendering.
                    if (restoreAspect)
                    {
                        camera.AspectRatio = aspect;
                    }
                }
                else
                {
                    layerContext.PopCamera(ctx);
                }
            });
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.colordepth", "ColorDepth", "Direct3D11",
           SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Render2(
            Spread<RenderLayerItem> renderLayers,
            [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 clearColor,
            [Default(true)] bool enableDepth,
            [Default(1280)] int width,
            [Default(720)] int height,
            [Default(true)] bool autoAspect,
            Camera camera,
            out Texture2dReadView depthView)

        {
            Render(renderLayers, clearColor, width, height, autoAspect, camera);
            // The second output is the linear-depth colour target's read view, not the
            // depth-stencil buffer.
            depthView = linearDepthView.ReadView;
            return this.colorView.ReadView;
        }

        /// <summary>
        /// SafeDispose nulls each field, and that makes the next Render rebuild the targets.
        /// </summary>
        private void ReleaseResources()
        {
            SafeDispose(ref colorView);
            SafeDispose(ref depthBufferView);
            SafeDispose(ref linearDepthView);
        }

        public void Dispose()
        {
            ReleaseResources();
            // The layer context lives for the renderer's whole lifetime, unlike the size-dependent
            // views.
            SafeDispose(ref layerContext);
        }
    }
}
