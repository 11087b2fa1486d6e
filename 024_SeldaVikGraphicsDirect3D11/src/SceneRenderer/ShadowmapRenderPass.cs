/*
 * Renders the opaque layers into a pooled, depth-only shadow map from a light's camera. The
 * constructor locks a 32-bit depth buffer from the device resource cache, square with side
 * ShadowMapWidth. Render pushes the camera and the shadow map frame buffer, clears depth, draws,
 * then pops both. Dispose unlocks the pool entry that the ShadowMap view belongs to.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public struct ShadowmapRenderPass : IDisposable
    {
        private Light light;
        private Camera camera;
        private ResourcePoolEntry<DepthBufferWithReadView, DepthBufferDesc> shadowMapResource;

        public ShadowmapRenderPass(Direct3D11GraphicsDevice graphicsDevice,
            Light light, Camera camera)
        {
            this.light = light;
            this.camera = camera;
            // The entry stays locked until Dispose calls Unlock.
            shadowMapResource = graphicsDevice.ResourceCache.LockDepthStencil(new DepthBufferDesc
            {
                Format = DepthFormat.d32,
                Size = new Size2(light.ShadowMapSettings.ShadowMapWidth, light.ShadowMapSettings.ShadowMapWidth)
            });
        }

        public Light Light { get { return light; } }
        /// <summary>
        /// SharpDX matrices use row vectors, so view times projection applies the view transform
        /// first.
        /// </summary>
        public Matrix ViewProjection { get { return camera.ViewMatrix * camera.ProjectionMatrix; } }
        public Texture2dReadView ShadowMap { get { return shadowMapResource.Resource.ReadView; } }
        public void Dispose()
        {
            shadowMapResource.Unlock();
        }

        /// <summary>
        /// Needs layerContext.GraphicsContext to be a Direct3D11GraphicsContext; otherwise the
        /// as-cast yields null and PushFrameBuffer throws.
        /// </summary>
        public void Render(IGraphicsCommandEncoder commandEncoder, RenderLayerContext layerContext,
            Core.Collections.Spread<RenderLayerItem> opaqueLayers)
        {
            commandEncoder.PushGroupNameOnly("Shadow map");
            var gc = layerContext.GraphicsContext;

            // The camera and frame buffer size are set before drawing, so the layers render with
            // the light's view at the shadow map's resolution.
            layerContext.PushCamera(gc, this.camera);
            layerContext.SetFrameBufferSize(gc, shadowMapResource.Resource.ReadView.Size);
            // The phase stays ShadowMap after this method returns.
            layerContext.RenderPhase = Core.Graphics.RenderPhaseType.ShadowMap;

            var d3dGC = gc as Direct3D11GraphicsContext;
            d3dGC.PushFrameBuffer(shadowMapResource.Resource.FrameBuffer);
            // Depth 1.0 is the far end of the usual depth range, so any fragment that passes a
            // less-than test overwrites it; stencil is cleared to 0.
            d3dGC.ClearDepth(shadowMapResource.Resource.DepthView, 1.0f, 0);
            opaqueLayers.RenderAll(commandEncoder, layerContext);

            layerContext.PopCamera(gc);
            d3dGC.PopFrameBuffer();

            commandEncoder.PopGroup();
        }
    }
}
