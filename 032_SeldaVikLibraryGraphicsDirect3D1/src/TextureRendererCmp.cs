/*
 * Renders a list of render layers into an off-screen target and returns a read view of it, in
 * three variants. The first exposes the frame buffer's write view to the layers. The second,
 * progressive variant accumulates passes with weights 1/(n+1). The third writes into a 3D volume.
 * Each variant keeps its own render layer context and target and rebuilds the target only when
 * size, format, sample count or write mode change. A frame is queued on the device's command
 * encoder as a prepare delegate, then the layers' own commands, then an end delegate; the two
 * delegates share captured locals.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core.Input;
using SeldaVik.Core.IO;
using SeldaVik.Runtime;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
namespace SeldaVik.Library.Graphics.Direct3D11
{

    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Collections;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;

    [ServiceImporter]
    public class TextureRendererCompute : IDisposable
    {
        /// <summary>
        /// When set, the attached control's size replaces the width and height inputs.
        /// </summary>
        private IFlareControlState controlState;
        [EventSink]
        public IFlareControlState Control {
            set {
                controlState = value;
            }
        }
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        private ForwardFrameBuffer frameBuffer;
        /// <summary>
        /// Used when no camera is supplied. Its aspect ratio is rewritten on every frame.
        /// </summary>
        private Camera defaultCamera = new Camera();
        public TextureRendererCompute(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        /// <summary>
        /// Resolves the output size, rebuilds frameBuffer if needed and queues the frame.
        /// RenderToTexture reads frameBuffer afterwards, so this must run first.
        /// </summary>
        private void Render(
            Spread<RenderLayerItem> renderLayers,
            [Default(true)]bool clear,
            Color4 clearColor,
            bool enableDepth,
            bool allowDepthRead,
            int width, int height,
            bool autoAspect,
            Format format,
            Camera camera)
        {
            // Both dimensions come from the control whenever one is attached. For example, an 800
            // x 600 control gives an 800 x 600 buffer whatever the inputs say.
            width = controlState != null ? (int)controlState.AttachedControl.Size.Width : width;
            height = controlState != null ? (int)controlState.AttachedControl.Size.Height : height;
            if (frameBuffer != null)
            {
                // Any change of format or size discards the buffer, so the block below recreates
                // it with the new settings.
                if (frameBuffer.Format != format ||
                    frameBuffer.Size.Width != width ||
                    frameBuffer.Size.Height != height ||
                    frameBuffer.Format != format)
                {
                    Core.Utilities.SafeDispose(ref frameBuffer);
                }
            }
            if (frameBuffer == null)
            {
                // Created single-sampled, with the depth-read flag passed in by the caller.
                frameBuffer = new ForwardFrameBuffer(this.graphicsDevice, new Size2(width, height),
                    MsaaSampleCount.One,
                    allowDepthRead,
                    format);
            }
            // Both delegates capture these locals as shared variables. The prepare step saves the
            // camera's old aspect and sets the flag, and the end step reads both to put the old
            // aspect back.
            var restoreAspect = false;
            float aspect = 1f;
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Prepare texture Renderer",
                ctx =>
                {
                    layerContext.AttachBuffers(ctx);
                    layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                    layerContext.RenderView = frameBuffer.RenderView;
                    layerContext.TextureWriteView = frameBuffer.WriteView;
                    if (camera != null)
                    {
                        // Only a supplied camera that opts in has its aspect overwritten. For
                        // example, 1280 x 720 gives 1280 / 720 = 1.7778, and the previous value is
                        // kept in aspect for the end step.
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
                        // The default camera gets width / height when autoAspect is on, and a
                        // square ratio of 1 otherwise.
                        if (autoAspect)
                            defaultCamera.AspectRatio = width / (float)height;
                        else
                            defaultCamera.AspectRatio = 1;

                        layerContext.PushCamera(ctx, defaultCamera);
                    }
                    layerContext.TextureWriteView = frameBuffer.WriteView;
                });

            graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
            // The layers record their commands between the two delegates, grouped under one name
            // on the encoder.
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            graphicsDevice.CommandEncoder.PopGroup();

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
            "End Pass",
            ctx =>
            {
                // Unbinds the compute write view in slot 0 once the layers have run.
                ctx.ResourceBindings.DetachWriteViewCompute(0);
                // Whichever camera was pushed in the prepare step is popped here.
                layerContext.PopCamera(ctx);
                if (camera != null && restoreAspect)
                {
                    camera.AspectRatio = aspect;
                }
            });
        }

        [MetadataAttribute(
            "flt.library.graphics.direct3d11.renderers.textureRendererCmp",
            "RenderTextureCompute",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        [ContentAttribute("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTexture(
            Spread<RenderLayerItem> renderLayers,
            [Default(true)]bool clear,
            [Default(new float[] { 0f, 0f, 0f, 1f })]Color4 clearColor,
            [Default(true)]bool enableDepth,
            [Default(1280)]int width, [Default(720)]int height,
            [Default(true)]bool autoAspect,
            [Default(Format.R8G8B8A8_UNorm)]Format format,
            Camera camera)
        {
            // Depth read access is always off for this output.
            Render(renderLayers, clear, clearColor, enableDepth, false, width, height, autoAspect, format, camera);

            // Render has just made sure that frameBuffer exists with the requested size and
            // format.
            return frameBuffer.ReadView;
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref layerContext);
            Core.Utilities.SafeDispose(ref frameBuffer);
        }
    } // class TextureRendererCompute

    [ServiceImporter]
    public class TextureRendererProgressive : IDisposable
    {
        private IFlareControlState controlState;
        [EventSink]
        public IFlareControlState Control
        {
            set
            {
                controlState = value;
            }
        }
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        private ForwardFrameBuffer frameBuffer;
        /// <summary>
        /// Counts the frames accumulated so far. Its value sets each frame's blend weight, and it
        /// only goes back to zero on reset or when the frame buffer is rebuilt.
        /// </summary>
        private int frameIndex;
        private Camera defaultCamera = new Camera();
        /// <summary>
        /// Copied from the operator input before each Render so that the prepare delegate can read
        /// it.
        /// </summary>
        private bool doAll;
        public TextureRendererProgressive(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
        }

        /// <summary>
        /// Same flow as the single-pass renderer. In addition, it honours a camera's custom render
        /// size and a sample count, opens and closes a frame-buffer pass, and renders the layers
        /// once or iterationCount times with averaging weights.
        /// </summary>
        private void Render(
            Spread<RenderLayerItem> renderLayers,
            [Default(true)]bool clear,
            Color4 clearColor,
            bool enableDepth,
            bool allowDepthRead,
            int width, int height,
            bool autoAspect,
            Format format,
            MsaaSampleCount sampleCount,
            Camera camera,
            int iterationCount,
            bool flush)
        {
            width = controlState != null ? (int)controlState.AttachedControl.Size.Width : width;
            height = controlState != null ? (int)controlState.AttachedControl.Size.Height : height;

            // A camera that asks for a custom render size overrides both the control size and the
            // inputs.
            if (camera != null)
            {
                if (camera.Properties.UseCustomRenderSize)
                {
                    width = camera.Properties.CustomRenderSize.Width;
                    height = camera.Properties.CustomRenderSize.Height;
                }
            }

            if (frameBuffer != null)
            {
                // The sample count is part of the rebuild check here as well.
                if (frameBuffer.Format != format ||
                    frameBuffer.Size.Width != width ||
                    frameBuffer.Size.Height != height ||
                    frameBuffer.SampleCount != sampleCount ||
                    frameBuffer.Format != format)
                {
                    Core.Utilities.SafeDispose(ref frameBuffer);
                }
            }
            if (frameBuffer == null)
            {
                // A new buffer holds no accumulated frames, so counting starts again from 0.
                frameIndex = 0;
                frameBuffer = new ForwardFrameBuffer(graphicsDevice, new Size2(width, height),
                    sampleCount,
                    allowDepthRead,
                    format);
            }
            var restoreAspect = false;
            float aspect = 1f;
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Prepare texture Renderer",
                ctx =>
                {
                    layerContext.AttachBuffers(ctx);
                    layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                    layerContext.RenderView = frameBuffer.RenderView;
                    if (camera != null)
                    {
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
                        if (autoAspect)
                            defaultCamera.AspectRatio = width / (float)height;
                        else
                            defaultCamera.AspectRatio = 1;

                        layerContext.PushCamera(ctx, defaultCamera);
                    }
                    // In doAll mode the clear input applies on every call, because every iteration
                    // is redone. Otherwise only frame 0 clears, and later frames draw over the
                    // existing content.
                    if (doAll)
                    {
                        if (clear)
                            frameBuffer.BeginPass(ctx, clearColor, 1.0f);
                        else
                            frameBuffer.BeginPass(ctx, null, 1.0f);
                    }
                    else
                    {
                        if (clear && frameIndex == 0)
                            frameBuffer.BeginPass(ctx, clearColor, 1.0f);
                        else
                            frameBuffer.BeginPass(ctx, null, 1.0f);
                    }
                });
            graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
            if (doAll)
            {
                // Iteration i gets weight 1/(i+1), so i = 0, 1 and 2 use 1, 0.5 and 0.333. If the
                // layers blend by that opacity, each pass becomes an equal share of the result.
                // frameIndex is not advanced in this mode, and an iterationCount of 0 renders no
                // layers.
                for (int i = 0; i < iterationCount; i++)
                {
                    layerContext.PushOpacity(graphicsDevice.GraphicsContext, 1.0f / (i + 1), OpacityOperationMode.Replace);
                    layerContext.FrameIndex = i;
                    renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
                    layerContext.PopOpacity(graphicsDevice.GraphicsContext);
                    // Flushing the command list after each iteration is controlled by the flush
                    // input.
                    if (flush)
                        graphicsDevice.GraphicsContext.FlushCommandList();

                }
            }
            else
            {
                // One pass per call. For example, the fourth call after a reset has frameIndex 3
                // and weight 1/4 = 0.25.
                layerContext.PushOpacity(graphicsDevice.GraphicsContext, 1.0f / (frameIndex + 1), OpacityOperationMode.Replace);
                layerContext.FrameIndex = frameIndex;
                renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
                layerContext.PopOpacity(graphicsDevice.GraphicsContext);
                // Incremented only here, so it grows by one on each call outside doAll mode until
                // a reset or a rebuild.
                frameIndex++;
            }
            graphicsDevice.CommandEncoder.PopGroup();

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
            "End Pass",
            ctx =>
            {
                // Ends the pass begun in the prepare delegate and pops the camera pushed there.
                frameBuffer.EndPass(ctx);
                layerContext.PopCamera(ctx);
                if (camera != null && restoreAspect)
                {
                    camera.AspectRatio = aspect;
                }
            });
        }

        [MetadataAttribute(
            "flt.library.graphics.direct3d11.renderers.textureRendererProgressive",
            "RenderTextureProgressive",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        [ContentAttribute("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTexture(
            Spread<RenderLayerItem> renderLayers,
            [Default(true)]bool clear,
            [Default(new float[] { 0f, 0f, 0f, 1f })]Color4 clearColor,
            [Default(true)]bool enableDepth,
            [Default(1280)]int width, [Default(720)]int height,
            [Default(true)]bool autoAspect,
            [Default(Format.R8G8B8A8_UNorm)]Format format,
            [Default(MsaaSampleCount.One)]MsaaSampleCount sampleCount,
            Camera camera, 
            int iterationCount = 1,
            bool doAll = false,
            bool reset = false,
            bool flush = false)
        {
            // Zeroing the counter before rendering makes this call clear, when clear is set, and
            // gives it full weight.
            if (reset)
                frameIndex = 0;

            this.doAll = doAll;
            Render(renderLayers, clear, clearColor, enableDepth, false, width, height, autoAspect, format, sampleCount, camera, iterationCount, flush);

            return frameBuffer.ReadView;
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref frameBuffer);
            Core.Utilities.SafeDispose(ref layerContext);
        }
    } // class TextureRendererProgressive

    [ServiceImporter]
    public class VolumeRenderer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Direct3D11GraphicsContext graphicsContext;
        RenderLayerContext layerContext;
        /// <summary>
        /// The write mode the current views were created for. It is compared with the input to
        /// decide whether to rebuild.
        /// </summary>
        VolumeWriteMode currentWriteMode = VolumeWriteMode.Compute;
        Texture3dUnorderedView writeView;
        Texture3dRenderView renderView;
        Texture3dReadView readView;
        FrameBufferView frameBuffer;
        public VolumeRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.graphicsContext = graphicsDevice.GraphicsContext;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsContext);
        }

        [MetadataAttribute(
            "flt.library.graphics.direct3d11.renderers.volumerenderer",
            "RenderVolume",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        public Texture3dReadView Render(
            Spread<RenderLayerItem> renderLayers,
            Color4 clearColor,
            bool doClear = true,
            int width = 32,
            int height = 32,
            int depth = 32,
            Format format = Format.R8G8B8A8_UNorm,
            VolumeWriteMode writeMode = VolumeWriteMode.Both,
            bool attachAsRenderView = false)
        {
            // A change of format, of any of the three dimensions, or of write mode releases the
            // views so that new ones are created below.
            if (readView != null)
            {
                if (readView.Format != format ||
                    readView.Size.X != width ||
                    readView.Size.Y != height ||
                    readView.Size.Z != depth ||
                    writeMode != currentWriteMode)
                {
                    ReleaseResources();
                }
            }
            currentWriteMode = writeMode;
            if (readView == null)
            {
                // Compute mode creates a writeable volume and acquires only unordered-access and
                // read views; no render view or frame buffer is created in this branch.
                if (writeMode == VolumeWriteMode.Compute)
                {
                    using (var rt = graphicsDevice.ResourceFactory.CreateWriteableVolume(new Size2(width, height), depth, format))
                    {
                        writeView = rt.AcquireUnorderedView();
                        readView = rt.AcquireReadView();
                    }
                }
                else
                {
                    // The last argument is true for Both, which also acquires an unordered-access
                    // view; RenderTarget mode gets only render and read views. Only the views are
                    // kept, and the volume object is disposed when the using block ends.
                    using (var rt = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(new Size2(width, height), depth, format, writeMode != VolumeWriteMode.RenderTarget))
                    {
                        if (writeMode == VolumeWriteMode.Both)
                            writeView = rt.AcquireUnorderedView();
                        renderView = rt.AcquireRenderView();
                        readView = rt.AcquireReadView();
                        frameBuffer = new FrameBufferView(renderView);
                    }
                }
            }
            // The views are set on the shared layer context just around RenderAll and cleared
            // again afterwards.
            layerContext.VolumeWriteView = writeView;
            layerContext.VolumeRenderView = renderView;
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Render volume: Begin",
                ctx =>
            {
                layerContext.AttachBuffers(ctx);
                layerContext.SetFrameBufferSize(ctx, new Size2(width, height));
                if (doClear && renderView != null)
                {
                    ctx.ClearRenderTarget(renderView, clearColor);
                }
                // A frame buffer pushed here is popped in the end delegate under the same
                // condition.
                if (attachAsRenderView && renderView != null)
                    ctx.PushFrameBuffer(frameBuffer);
            });
            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Render volume: End",
                ctx =>
            {
                if (attachAsRenderView && renderView != null)
                    ctx.PopFrameBuffer();
                else
                {
                    // When no frame buffer was pushed, the compute write view in slot 0 is unbound
                    // instead.
                    ctx.ResourceBindings.DetachWriteViewCompute(0);
                }
            });
            layerContext.VolumeRenderView = null;
            layerContext.VolumeWriteView = null;
            return readView;
        }

        void ReleaseResources()
        {
            Core.Utilities.SafeDispose(ref writeView);
            Core.Utilities.SafeDispose(ref renderView);
            Core.Utilities.SafeDispose(ref readView);
        }
        /// <summary>
        /// frameBuffer is only dropped here. The render view it wraps is released by
        /// ReleaseResources.
        /// </summary>
        public void Dispose()
        {
            ReleaseResources();
            Core.Utilities.SafeDispose(ref layerContext);
            frameBuffer = null;
        }
    }
} // namespace SeldaVik.Library.Graphics.Direct3D11
