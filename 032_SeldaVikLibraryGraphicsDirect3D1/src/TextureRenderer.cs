/*
 * Renders layers into an offscreen forward frame buffer and exposes its colour view, and
 * optionally its depth view, through five operators. The operators differ only in format, clearing
 * and whether depth can be read. All of them go through Render. Render picks the target size from
 * an attached control, or else from a camera's custom size, recreates the frame buffer when size,
 * format or sample count change, and queues a prepare command, the layers inside a named group,
 * and an end-pass command. A camera's aspect ratio may be overwritten in prepare and restored in
 * end pass, with the old value passed between the two commands through captured locals.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DXGI;
using System;
using SeldaVik.Core.Input;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class TextureRenderer : IDisposable
    {
        /// <summary>
        /// Set through the Control event sink; while it is non-null, the attached control's size
        /// replaces the width and height inputs.
        /// </summary>
        private IFlareControlState controlState;

        [EventSink]
        public IFlareControlState Control { set { this.controlState = value; } }


        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        private ForwardFrameBuffer frameBuffer;

        /// <summary>
        /// Used whenever no camera is supplied. Its aspect ratio is rewritten on every such call.
        /// </summary>
        Camera defaultCamera = new Camera();

        public TextureRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if(graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }


            this.graphicsDevice = graphicsDevice;
            this.layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);

        }


        /// <summary>
        /// The target size is chosen in priority order: camera custom size, then control size, then
        /// the width and height arguments.
        /// </summary>
        void Render(Spread<RenderLayerItem> renderLayers,  [ Default(true)] bool clear, Color4 clearColor, bool enableDepth,bool allowDepthRead,  int width, int height
            , bool autoAspect, Format format, MsaaSampleCount sampleCount ,Camera camera)
        {
            // For example, with an attached control of 800 x 600 and width 1280, the size used is
            // 800 x 600.
            width = (controlState != null) ? (int)controlState.AttachedControl.Size.Width : width;
            height = (controlState != null) ? (int)controlState.AttachedControl.Size.Height : height;

            // A camera with a custom render size overrides both the control size and the
            // arguments.
            if (camera != null && camera.Properties.UseCustomRenderSize) {
                width = camera.Properties.CustomRenderSize.Width;
                height = camera.Properties.CustomRenderSize.Height;
            }

            if (frameBuffer != null)
            {
                // Any difference in format, size or sample count rebuilds the buffer. For example,
                // resizing the control from 1280 x 720 to 1280 x 700 creates a new frame buffer on
                // the next call.
                if(frameBuffer.Format != format || frameBuffer.Size.Width != width || frameBuffer.Size.Height != height || frameBuffer.SampleCount != sampleCount || frameBuffer.Format != format)
                {
                    Core.Utilities.SafeDispose(ref frameBuffer);
                }
            }

            if (this.frameBuffer == null)
            {
                this.frameBuffer = new ForwardFrameBuffer(graphicsDevice, new SharpDX.Size2(width, height), sampleCount,allowDepthRead,format);
            }

            // Both locals are captured by the prepare and end-pass commands. Prepare writes them
            // and end pass reads them, which depends on prepare running first, as the queue order
            // ensures.
            bool restoreAspect = false;
            float aspect = 1f;

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "Prepare texture Renderer"
                , ctx =>
                {
                    layerContext.AttachBuffers(ctx);
                    layerContext.SetFrameBufferSize(ctx, new SharpDX.Size2(width, height));
                    // The render view is assigned at execution time, inside the command, using
                    // whichever frame buffer is current then.
                    layerContext.RenderView = this.frameBuffer.RenderView;
                    if (camera != null)
                    {
                        // The camera's own ratio is replaced only when both flags allow it. The
                        // old value is saved so end pass can put it back; for example, 1920 x 1080
                        // sets 1.777… for this pass only.
                        if(autoAspect && camera.AutoAspectRatio)
                        {
                            aspect = camera.AspectRatio;
                            camera.AspectRatio = (float)width/(float)height;

                            restoreAspect = true;
                        }

                        layerContext.PushCamera(ctx,camera);
                    }
                    else
                    {
                        if (autoAspect)
                        {
                            defaultCamera.AspectRatio = (float)width / (float)height;
                        }
                        else
                        {
                            defaultCamera.AspectRatio = 1.0f;
                        }
                        // The default camera is pushed with either the target's ratio or a fixed
                        // 1.0, so every pass pushes exactly one camera.
                        layerContext.PushCamera(ctx, this.defaultCamera);
                    }
                    if (clear)
                    {
                        // Clearing uses the given colour and a depth of 1.0. Otherwise null is
                        // passed for both, so BeginPass gets no clear values.
                        this.frameBuffer.BeginPass(ctx,clearColor, 1.0f);
                    }
                    else
                    {
                        this.frameBuffer.BeginPass(ctx, null, null);
                    }
                }
            );

           // The group brackets only the layers' commands and must be popped after them.
           graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");

            renderLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);

           graphicsDevice.CommandEncoder.PopGroup();

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate(
                "End Pass"
                , ctx =>
                {
                    this.frameBuffer.EndPass(ctx);
                    // Whichever camera was pushed in prepare is popped here.
                    layerContext.PopCamera(ctx);
                    // The ratio is restored only if prepare changed it, leaving a user camera as
                    // it was before the pass.
                    if (camera != null && restoreAspect)
                    {
                        camera.AspectRatio = aspect;
                    }
                }
            );
        }

        [Operator]
        [Metadata("flt.library.graphics.direct3d11.renderers.textureRenderer", "RenderTexture", "Direct3D11",  SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTexture(Spread<RenderLayerItem> renderLayers, [Default(true)] bool clear,[Default(new float[] { 0f, 0f, 0f, 1f })] Color4 clearColor ,[Default(true)]bool enableDepth, [Default(1280)] int width
            , [Default(720)] int height, [Default(true)]bool autoAspect, [Default(Format.R8G8B8A8_UNorm)]  Format format, [Default(MsaaSampleCount.One)]MsaaSampleCount sampleCount,Camera camera)
        {
            // Depth reading is off here. The returned view belongs to the frame buffer that the
            // queued commands will fill, not to finished content.
            Render(renderLayers, clear, clearColor, enableDepth,false, width, height, autoAspect, format, sampleCount, camera);
            return this.frameBuffer.ReadView;
        }

        [Operator]
        [Metadata("flt.library.graphics.direct3d11.renderers.textureRendererWithDepth", "RenderTextureDepth", "Direct3D11",  SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTextureWithDepthRead(Spread<RenderLayerItem> renderLayers, [Default(true)] bool clear, [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 clearColor, [Default(true)] bool enableDepth, [Default(1280)] int width
            , [Default(720)] int height, [Default(true)] bool autoAspect, [Default(Format.R8G8B8A8_UNorm)] Format format, [Default(MsaaSampleCount.One)] MsaaSampleCount sampleCount, Camera camera,out Texture2dReadView depthBufferView)
        {
            // Depth reading is on, so the frame buffer can provide a depth read view alongside the
            // colour view.
            Render(renderLayers, clear, clearColor, enableDepth, true, width, height, autoAspect, format, sampleCount, camera);
            depthBufferView = this.frameBuffer.DepthReadView;
            return this.frameBuffer.ReadView;
        }

        [Operator]
        [Metadata("flt.library.graphics.direct3d11.renderers.lookupRenderer", "RenderLookupTexture", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTextureLookup(Spread<RenderLayerItem> renderLayers, [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 clearColor, [Default(true)] bool enableDepth, [Default(1280)] int width
            , [Default(720)] int height, [Default(true)] bool autoAspect, Camera camera)
        {
            // Lookup rendering never clears and always uses 32-bit float RGBA with one sample.
            Render(renderLayers, false, clearColor, enableDepth,false, width, height, autoAspect, Format.R32G32B32A32_Float, MsaaSampleCount.One, camera);
            return this.frameBuffer.ReadView;
        }


        [Operator]
        [Metadata("flt.library.graphics.direct3d11.renderers.lookupRendererWithDepth", "RenderLookupTextureDepth", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTextureLookupWithDepthRead(Spread<RenderLayerItem> renderLayers, [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 clearColor, [Default(true)] bool enableDepth, [Default(1280)] int width
            , [Default(720)] int height, [Default(true)] bool autoAspect, Camera camera,out Texture2dReadView depthBufferView)
        {
            // Same as the lookup operator above, with depth reading enabled and the depth view
            // returned as well.
            Render(renderLayers, false, clearColor, enableDepth, true, width, height, autoAspect, Format.R32G32B32A32_Float, MsaaSampleCount.One, camera);
            depthBufferView = this.frameBuffer.DepthReadView;
            return this.frameBuffer.ReadView;
        }


        [Operator]
        [Metadata("flt.library.graphics.direct3d11.renderers.idRenderer", "RenderId", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderId(Spread<RenderLayerItem> renderLayers, [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 clearColor, [Default(true)] bool enableDepth, [Default(1280)] int width
            , [Default(720)] int height, [Default(true)] bool autoAspect, Camera camera, out Texture2dReadView depthBufferView)
        {
            // ID rendering uses a single-channel unsigned integer format, never clears, and
            // returns the depth view.
            Render(renderLayers, false, clearColor, enableDepth, true, width, height, autoAspect, Format.R32_UInt, MsaaSampleCount.One, camera);
            depthBufferView = this.frameBuffer.DepthReadView;
            return this.frameBuffer.ReadView;
        }

        public void Dispose()
        {
            // The frame buffer is released before the layer context that was shared by all passes.
            Core.Utilities.SafeDispose(ref frameBuffer);
            Core.Utilities.SafeDispose(ref this.layerContext);
        }
    }
}
