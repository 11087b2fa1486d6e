/*
 * Draws the scene's overlay layers over the current back buffer. Apply first picks the camera the
 * layers use from the overlay render space, then either renders the layers straight into the
 * current frame buffer or, when multisampling is requested, copies the current image into a locked
 * multisampled target, renders the layers there and resolves the result back into the current
 * target. One overlay camera is kept between calls.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Library.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Scene render overlay render pass.
    /// </summary>
    public class OverlayRenderPass
    {
        #region Fields

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private BlitShaders blitShaders;
        /// <summary>
        /// Reused across calls; the Projection and ScreenWithAspect cases only change its aspect
        /// ratio, while the Default case replaces it with a new camera.
        /// </summary>
        private Camera overlayCamera = new Camera();

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="OverlayRenderPass"/>.
        /// </summary>
        /// <param name="graphicsDevice"> The linked graphcis device. </param>
        public OverlayRenderPass(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                () => new BlitShaders(graphicsDevice));
        }

        #endregion // Constructor

        #region Public

        /// <summary>
        /// Applies this overlay render pass to the input texture.
        /// </summary>
        /// <param name="graphicsContext"> The graphics context.</param>
        /// <param name="renderData"> The render data containing render settings and layers. </param>
        /// <param name="camera"> The scene camera. </param>
        /// <param name="layerContext"> The rendering layer context. </param>
        /// <param name="currentTexture"> The current back buffer. </param>
        /// <param name="currentTarget"> The current render target view. </param>
        /// <param name="currentFrameBuffer"> The current frame buffer view. </param>
        public void Apply(Direct3D11GraphicsContext graphicsContext, ref SceneRenderData renderData, Camera camera,
                          RenderLayerContext layerContext, Texture2dReadView currentTexture, 
                          Texture2dRenderView currentTarget, FrameBufferView currentFrameBuffer)
        {
            // When the overlay layer spread holds no valid element, nothing is drawn and no render
            // target is locked.
            if (!renderData.overlayLayers.HasValidElement())
            {
                return;
            }


            // Starts as the kept camera, so a render space matched by none of the branches below
            // still renders with it.
            var overlayCamera = this.overlayCamera;
            if (renderData.overlayLayerRenderSpace == RenderSpace.Screen)
            {
                // Screen space hands the layer pass no camera at all.
                overlayCamera = null;
            }
            else if (renderData.overlayLayerRenderSpace == RenderSpace.Projection)
            {
                this.overlayCamera.AspectRatio = 1;
                overlayCamera = this.overlayCamera;
            }
            else if (renderData.overlayLayerRenderSpace == RenderSpace.ScreenWithAspect)
            {
                // The float cast keeps the division from truncating: a 1920 by 1080 render gives
                // 1.777..., where integer division would give 1.
                this.overlayCamera.AspectRatio = renderData.RenderSize.Width / (float)renderData.RenderSize.Height;
                overlayCamera = this.overlayCamera;
            }
            else if (renderData.overlayLayerRenderSpace == RenderSpace.Default)
            {
                // Default space builds a camera from the scene camera's properties but with an
                // identity view matrix.
                this.overlayCamera = new Camera(camera.Properties, "");
                this.overlayCamera.SetCustomView(SharpDX.Matrix.Identity);
                overlayCamera = this.overlayCamera;
            }

            if (renderData.overlaySampleCount != MsaaSampleCount.One)
            {
                var desk = new MsaaRenderTargetDesc
                {
                    Format = currentTexture.Format,
                    Size = renderData.RenderSize,
                    SampleCount = renderData.overlaySampleCount
                };

                // The locked target matches the back buffer format and render size with the
                // requested sample count, and stays locked until the Unlock call after the
                // resolve.
                var msaaResource = graphicsDevice.ResourceCache.LockMsaaRenderTarget(desk);

                graphicsContext.PushFrameBuffer(msaaResource.Resource.FrameBuffer);
                // The current image is copied into the multisampled target first, so the overlay
                // is drawn over the scene rather than over whatever the locked target held.
                graphicsContext.SetPipelineState(blitShaders.BlitTexture());
                graphicsContext.ResourceBindings.AttachTextureReadView(currentTexture, 0, ResourceBindingStageFlags.Pixel);
                // Three vertices with no input layout make one triangle whose positions come from
                // the vertex shader alone.
                graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                graphicsContext.DrawPoints(3, 0);
                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Pixel);
                graphicsContext.PopFrameBuffer();
        
                var pass = new LayerRenderPass(graphicsDevice, msaaResource.Resource.FrameBuffer, Core.Graphics.RenderPhaseType.Editor, overlayCamera, renderData.overlayLayers, null);
                pass.Apply(graphicsDevice.GraphicsContext, layerContext);

                // The resolve writes the multisampled result, scene plus overlay, into the current
                // target; only after that is the lock taken above released.
                graphicsContext.ResolveMultisampledResource(msaaResource.Resource.MsaaRenderView, currentTarget);
                msaaResource.Unlock();
            }
            else
            {
                var pass = new LayerRenderPass(graphicsDevice, currentFrameBuffer, Core.Graphics.RenderPhaseType.Editor, overlayCamera, renderData.overlayLayers, null);
                pass.Apply(graphicsDevice.GraphicsContext, layerContext);
            }
        }

        #endregion // Public
    }
}
