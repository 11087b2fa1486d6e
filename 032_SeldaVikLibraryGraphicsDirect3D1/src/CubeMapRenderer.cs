/*
 * Renders layers into the six faces of a cube render target around a camera's position and returns
 * a read view of the cube with its mip chain built. Render creates the cube target, a matching
 * depth cube and per-face views whenever the size changes. Then, for each face, it queues a
 * prepare delegate that sets up a per-face camera, binds lights and the face's frame buffer,
 * followed by the layers' commands and an end delegate. A final delegate builds the mip chain and
 * detaches the lights. All delegates run later, in the order they were queued.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class CubeMapRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderLayerContext layerContext;
        /// <summary>
        /// Takes the light list per face and binds it to the context; it is attached for each face
        /// and detached after the mip chain.
        /// </summary>
        private SceneLightProcessor lightProcessor;
        private RenderTargetCube cubeTarget;
        private DepthStencilCube cubeDepth;
        private Texture2dReadView readView;

        private FrameBufferView frameBuffer;

        Camera defaultCamera = new Camera();
        /// <summary>
        /// One render view and one depth view per cube face, filled by the acquire calls when the
        /// cube is created.
        /// </summary>
        Texture2dRenderView[] renderViews = new Texture2dRenderView[6];
        Texture2dDepthView[] depthViews = new Texture2dDepthView[6];

        public CubeMapRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            layerContext = new RenderLayerContext(this.graphicsDevice, this.graphicsDevice.GraphicsContext);
            lightProcessor = new SceneLightProcessor(this.graphicsDevice);
        }
        private void Render(
            Spread<RenderLayerItem> renderLayers,
            Color4 clearColor,
            bool enableDepth,
            bool allowDepthRead,
            int width,
            [DataCollector] IReadOnlyList<Light> lights,
            Format format,
            MsaaSampleCount sampleCount,
            Camera camera)
        {
            if (camera == null)
            {
                // Only the camera's position and its near and far planes are read below, so the
                // default camera's values apply when none is passed.
                camera = Camera.Default;
            }
            if (this.cubeTarget != null)
            {
                // width is the edge of each square face; for example, 512 gives six 512x512 faces.
                // A changed value releases everything so that it is rebuilt below.
                if (this.cubeTarget.Size != width)
                {
                    ReleaseResources();
                }
            }
            if (this.cubeTarget == null)
            {
                cubeTarget = graphicsDevice.ResourceFactory.CreateRenderTargetCube(width, format, true);

                cubeDepth = DepthStencilCube.FromTextureReadWrite(cubeTarget, graphicsDevice.ResourceFactory.ResourceTracker,
                    TypelessDepthFormat.d24s8);
                cubeDepth.AquireSliceRenderViews(depthViews);
                cubeTarget.AquireSliceRenderViews(renderViews);
                readView = cubeTarget.AcquireReadView();
            }
            // All six faces share one camera. Each prepare delegate rewrites its view and
            // projection before pushing it, which works because the delegates run one after
            // another.
            var sliceCamera = new Camera();
            for (int i = 0;i < 6; i++)
            {
                // A for loop has a single i shared by every iteration, so each closure needs its
                // own copy; otherwise every delegate would see 6.
                int sliceIndex = i;
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Prepare texture Renderer " + i.ToString(), (ctx) =>
                {
                    sliceCamera.SetCustomView(CubeMapTransforms.LookatLH(camera.Position, sliceIndex));
                    sliceCamera.SetCustomProjection(CubeMapTransforms.ProjectionLH(camera.NearPlane,
                        camera.FarPlane), camera.NearPlane, camera.FarPlane);
                    // The frameBuffer field is replaced for each face, so once all the delegates
                    // have run it refers to the last face's views.
                    frameBuffer = FrameBufferView.FromDepthAndRenderViews(this.depthViews[sliceIndex],
                            this.renderViews[sliceIndex]);
                    this.layerContext.AttachBuffers(ctx);
                    layerContext.SetFrameBufferSize(ctx, new Size2(width, width));
                    layerContext.RenderView = renderViews[sliceIndex];
                    layerContext.RenderSliceIndex = sliceIndex;
                    layerContext.PushCamera(ctx, sliceCamera);
                    // The light list is processed against this face's camera frustum before the
                    // light data is attached and written.
                    lightProcessor.ApplyCulledLights(lights, sliceCamera.Frustum);
                    this.lightProcessor.Attach(ctx);
                    this.lightProcessor.Write(ctx);
                    ctx.ResourceBindings.DetachResourceReadView(80,
                       ResourceBindingStageFlags.Pixel);
                    ctx.ResourceBindings.DetachResourceReadView(81,
                      ResourceBindingStageFlags.Pixel);

                    // Both the colour view and the depth view of this face are cleared before its
                    // frame buffer is pushed.
                    ctx.ClearRenderTarget(renderViews[sliceIndex], clearColor);
                    ctx.ClearDepth(depthViews[sliceIndex], 1, 0);
                    ctx.PushFrameBuffer(frameBuffer);
                });
                // Set while encoding, not inside a delegate, so the layers encoded next see the
                // environment phase.
                layerContext.RenderPhase = RenderPhaseType.Environment;
                this.graphicsDevice.CommandEncoder.PushGroupNameOnly("Render Texture - Layers");
                renderLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
                this.graphicsDevice.CommandEncoder.PopGroup();
                this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("End Pass " + i.ToString(), (ctx) =>
                {
                    ctx.PopFrameBuffer();
                    layerContext.PopCamera(ctx);
                });
            }

            // Runs after all six face passes, so the mips are built from finished faces.
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Mip chain ", (ctx) =>
            {
                graphicsDevice.GraphicsContext.BuildMipChain(readView);
                lightProcessor.Detach(ctx);
            });
        }
        [Metadata("flt.library.graphics.direct3d11.renderers.cubemapRenderer", "RenderCube", "Direct3D11",
            SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderToTexture(
            Spread<RenderLayerItem> renderLayers,
            [Default(new float[] { 0f, 0f, 0f, 1f })] Color4 clearColor,
            [Default(true)] bool enableDepth,
            [Default(512)] int width,
            [DataCollector] IReadOnlyList<Light> lights,
            [Default(Format.R8G8B8A8_UNorm)] Format format,
            [Default(MsaaSampleCount.One)] MsaaSampleCount sampleCount,
            Camera camera)
        {
            Render(renderLayers, clearColor, enableDepth, false, width, lights, format, sampleCount, camera);
            return this.readView;
        }

        /// <summary>
        /// Also disposes the per-face view arrays, which are refilled when the cube is rebuilt.
        /// </summary>
        private void ReleaseResources()
        {
            SafeDispose(ref cubeTarget);
            SafeDispose(ref cubeDepth);
            SafeDispose(ref readView);
            SeldaVik.Core.Utilities.SafeDisposeAll(renderViews);
            SeldaVik.Core.Utilities.SafeDisposeAll(depthViews);
        }

        public void Dispose()
        {
            ReleaseResources();
            SafeDispose(ref layerContext);
            SafeDispose(ref lightProcessor);
        }
    }
}
