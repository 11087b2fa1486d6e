/*
 * Turns a deferred scene renderer into a graph node. Each call gathers the camera, the layer
 * spreads, lights, environment maps and post-processors into a new SceneRenderData. The renderer
 * prepares that data, renders it, and returns the final image along with its individual G-buffer
 * views. The render size comes from the attached control when a control state has been pushed in
 * through the Control setter, and from the width and height inputs otherwise. One renderer is
 * created in the constructor and reused on every call, so the G-buffer outputs are always read
 * from that same instance until Dispose releases it.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.Materials;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;

using SeldaVik.Core.Input;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.IO;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SceneDefferedRendererNode : IDisposable
    {
        /// <summary>
        /// Set through the Control event sink. While it stays null, the width and height inputs are
        /// used unchanged.
        /// </summary>
        private IFlareControlState controlState;
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Owned by this node: created in the constructor and released in Dispose.
        /// </summary>
        private SceneDefferedRenderer renderer;

        /// <summary>
        /// Just to obtain the current size of the control.
        /// </summary>
        [EventSink]
        public IFlareControlState Control { set { controlState = value; } }

        public SceneDefferedRendererNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            // Built once with the device passed in and reused by every RenderSceneToTexture call.
            renderer = new SceneDefferedRenderer(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.sceneDeferredRenderer",
            "RenderDeffered",
            "Direct3D11",
            Author = "daldetro",
            SubCategory = "Scene",
            Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderSceneToTexture(
            SceneRenderOptions renderOptions,
            Spread<RenderLayerItem> opaqueLayers,
            Spread<RenderLayerItem> transparentLayers,
            Spread<RenderLayerItem> overlayLayers,
            Spread<RenderLayerItem> editorLayers,
            [Default(1280)] int width,
            [Default(720)] int height,
            [Default(true)] bool autoAspect,
            Camera camera,
            [DataCollector]
            IReadOnlyList<Spread<Light>> lights,
            Texture2dReadView environmentMap,
            Texture2dReadView irradianceMap,
            Spread<Texture3dReadView> densityVolumes,
            Spread<Texture2dReadView> lightMaps,
            [DataCollector]
            IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enablePostProcessors,
            [Default(true)] bool autoOrderPostProcessors,
            [OrderAttribute(1)] out Texture2dReadView diffuseTexture,
            [OrderAttribute(2)] out Texture2dReadView normalsTexture,
            [OrderAttribute(3)] out Texture2dReadView specularTexture,
            [OrderAttribute(4)] out Texture2dReadView emissiveTexture,
            [OrderAttribute(5)] out Texture2dReadView depthTexture,
            [OrderAttribute(6)] out Texture2dReadView stencilTexture
            )
        {
            // An attached control overrides both inputs. For example, a 1920x1080 control renders
            // at 1920x1080 even when width and height are 1280 and 720. Fractional sizes are
            // truncated by the int cast.
            width = (this.controlState != null) ? (int)this.controlState.AttachedControl.Size.Width : width;
            height = (this.controlState != null) ? (int)this.controlState.AttachedControl.Size.Height : height;

            // The node's two flags are written onto renderOptions before it is stored in the
            // render data, so these inputs win over whatever renderOptions already held.
            renderOptions.EnablePostProcessors = enablePostProcessors;
            renderOptions.AutoOrderPostProcessors = autoOrderPostProcessors;

            // A fresh data object is built on every call, with a black clear color and no MSAA.
            SceneRenderData sceneRenderData = new SceneRenderData();
            sceneRenderData.Camera = camera;
            sceneRenderData.clearColor = Color4.Black;
            sceneRenderData.densityVolumes = densityVolumes;
            sceneRenderData.editorLayers = editorLayers;
            sceneRenderData.environmentMap = environmentMap;
            sceneRenderData.irradianceMap = irradianceMap;
            sceneRenderData.lightMaps = lightMaps;
            sceneRenderData.lights = lights;
            sceneRenderData.opaqueLayers = opaqueLayers;
            sceneRenderData.overlayLayers = overlayLayers;
            sceneRenderData.postProcessors = postProcessors;
            sceneRenderData.renderOptions = renderOptions;
            sceneRenderData.RenderSize = new Size2(width, height);
            sceneRenderData.SampleCount = MsaaSampleCount.One;
            sceneRenderData.transparentLayers = transparentLayers;

            // PrepareScene and RenderScene receive the same data object, and preparation must come
            // first.
            renderer.PrepareScene(sceneRenderData);
            var image = renderer.RenderScene(sceneRenderData);

            // The G-buffer views are read from the renderer only after RenderScene has run for
            // this call's data.
            diffuseTexture = renderer.GBuffers.DiffuseRoughView;
            normalsTexture = renderer.GBuffers.NormalOcclusionView;
            specularTexture = renderer.GBuffers.SpecularReflectionView;
            emissiveTexture = renderer.GBuffers.EmissiveView;
            depthTexture = renderer.GBuffers.DepthReadView;
            stencilTexture = renderer.GBuffers.StencilReadView;

            return image;
        }

        public void Dispose()
        {
            // Releases only the renderer created here; the graphics device was supplied from
            // outside and is not disposed by this node.
            Core.Utilities.SafeDispose(ref renderer);
        }
    }
}
