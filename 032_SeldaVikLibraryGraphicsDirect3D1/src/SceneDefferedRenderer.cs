/*
 * Renders a scene with deferred shading and returns the final texture. The constructor builds
 * shared objects once: a layer context, a post-processor register and context, global light
 * shaders, the deferred renderer, a transparent-object unit and a depth state for opaque geometry.
 * On each call, the opaque layers fill the G-buffers, the G-buffer views are exposed as outputs,
 * and lights are attached and shaded with the environment and irradiance maps. Post processors
 * plus any transparent layers are then collected into commands. If there are commands, they run as
 * a chain and editor and overlay layers draw onto the chain's last output; otherwise they draw
 * straight onto the shaded texture.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Input;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SceneDefferedRenderer: IDisposable
    {

        /// <summary>
        /// Set through Control; when present, its attached control's size replaces the width and
        /// height inputs.
        /// </summary>
        IFlareControlState controlState;

        Direct3D11GraphicsDevice graphicsDevice;
        Direct3D11GraphicsContext graphicsContext;
        ShaderCollectionFactory shaderCollectionFactory;
        RenderLayerContext layerContext;
        DefferedLightsShaders lightShaders;
        /// <summary>
        /// Collects post-processor commands for each frame; BeginCollect restarts it every call.
        /// </summary>
        ScenePostProcessorRegisterContext postProcessorRegister;
        /// <summary>
        /// Runs the collected commands over the scene result and tracks the last written view.
        /// </summary>
        ScenePostProcessorContext postProcessorContext;
        DefferedRenderer renderer;
        
        /// <summary>
        /// Reused each frame; its layer context and transparent layers are reassigned before it is
        /// registered.
        /// </summary>
        DrawTransparentObjectsUnit transparentUnit;
        RenderState defaultState;

        /// <summary>
        /// Write-only sink; passing null makes the explicit width and height inputs apply again.
        /// </summary>
        [EventSink]
        public IFlareControlState Control { set { controlState = value; } }

        public SceneDefferedRenderer(Direct3D11GraphicsDevice graphicsDevice, ShaderCollectionFactory shaderCollectionFactory)
        {
            if (graphicsDevice is null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            graphicsContext = graphicsDevice.GraphicsContext;
            this.shaderCollectionFactory = shaderCollectionFactory;
            layerContext = new RenderLayerContext(this.graphicsDevice, graphicsContext);
            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext(this.graphicsDevice);

            // Created through the factory with global storage and given back with Release in
            // Dispose, not disposed directly.
            lightShaders = this.shaderCollectionFactory.CreateShaderCollection<DefferedLightsShaders>(
                () => DefferedLightsShaders.Create(this.graphicsDevice), 
                SchaderCollectionStorage.Global);
            renderer = new DefferedRenderer(
                graphicsDevice, 
                lightShaders, 
                new StencilTestStates(graphicsDevice)
                );
          
            transparentUnit = new DrawTransparentObjectsUnit(this.graphicsDevice);

            // Opaque layers draw with the default depth test against stencil reference 1,
            // so they fill the G-buffer depth as they are drawn.
            defaultState = this.graphicsDevice.RenderStates.Default.Clone();
            // Depth-stencil state is taken from the device default rather than from the clone.
            defaultState.DepthStencil = this.graphicsDevice.RenderStates.Default.DepthStencil;
            defaultState.DepthStencilReference = 1;
        }

        [Metadata("flt.library.graphics.direct3d11.renderers.sceneDeferredRenderer",
            "RenderDeffered",
            "Direct3D11",
            SubCategory = "Scene",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView RenderSceneToTexture(
            Spread<RenderLayerDelegate> opaqueLayers,
            Spread<RenderLayerDelegate> transparentLayers,
            Spread<RenderLayerDelegate> overlayLayers,   // render no depth geometry, called within the camera viewport framebuffer
            Spread<RenderLayerDelegate> editorLayers,   // render opaque depth tested geometry, called within the camera viewport framebuffer            
            [Default(1280)]int width, 
            [Default(720)]int height, 
            [Default(true)]bool autoAspect,
            Camera camera, 
            [DataCollector]IReadOnlyList<Light> lights, 
            Texture2dReadView environmentMap,
            Texture2dReadView irradianceMap,
            [DataCollector] IReadOnlyList<ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enablePostProcessors,
            [Default(true)] bool autoOrderPostProcessors,
            [Order(1)] out Texture2dReadView diffuseTexture,
            [Order(2)] out Texture2dReadView normalsTexture,
            [Order(3)] out Texture2dReadView specularTexture,
            [Order(4)] out Texture2dReadView emissiveTexture,
            [Order(5)] out Texture2dReadView depthTexture,
            [Order(6)] out Texture2dReadView stencilTexture
            )   
        {
            // A null camera falls back to a fresh default camera on each call.
            camera = camera ?? new Camera();
            // With a control attached, its size wins over the inputs, e.g. an 800x600 control
            // gives an 800x600 target instead of 1280x720; fractional sizes are truncated by the
            // int cast.
            width = controlState!=null ? (int)controlState.AttachedControl.Size.Width : width;
            height = controlState != null ? (int)controlState.AttachedControl.Size.Height : height;
            // The target size is set before the G-buffer pass so the buffers match this frame's
            // size.
            renderer.SetTargetBuffer(new Size2(width, height));
            renderer.BeginGBufferPass(layerContext, camera);


            // Push and pop enclose only the opaque layers so later passes run without this
            // state.
            graphicsContext.PushState(defaultState);
            opaqueLayers.RenderAll(layerContext);
            graphicsContext.PopState();

            // The G-buffers are complete only after this call, so the views below are read
            // afterwards.
            renderer.EndGBufferPass(layerContext);

            // Outputs are views onto the renderer's own G-buffers, so they change on the next
            // render.
            diffuseTexture = renderer.GBuffers.DiffuseRoughView;
            specularTexture = renderer.GBuffers.SpecularReflecitonView;
            normalsTexture = renderer.GBuffers.NormalOcclusionView;
            depthTexture = renderer.GBuffers.DepthReadView;
            emissiveTexture = renderer.GBuffers.EmissiveView;
            stencilTexture = renderer.GBuffers.StencilReadView;


            // Lights are culled against the camera frustum; the opaque layers are passed along
            // with them.
            renderer.AttachLights(opaqueLayers, layerContext, lights, camera.Frustum);

            // Produces ShadedTexture, which is the scene image used by both branches below.
            renderer.ApplyShading(graphicsContext, environmentMap, irradianceMap);

            #region RenderTransparentLayers
            // Collection starts from the incoming post processors (none while they are disabled);
            // transparent objects are then added as one more command, so they go through the post chain.
            postProcessorRegister.BeginCollect(enablePostProcessors ? postProcessors : Array.Empty<ScenePostProcessorDelegate>());

            // A null or empty spread skips registration, so the transparent unit is not drawn that
            // frame.
            if (transparentLayers != null && transparentLayers.SliceCount > 0)
            {
                transparentUnit.RenderLayerContext = layerContext;
                transparentUnit.TransparentLayers = transparentLayers;
                postProcessorRegister.Register(transparentUnit);
            }

            var commands = postProcessorRegister.Commands;

            #endregion


            // With post processors disabled only the transparent objects can be registered, so
            // they are still drawn.
            if (commands.Count > 0)
            {
                // Gives the chain the shaded image plus depth and stencil views to read while it
                // runs.
                postProcessorContext.SetSceneResult(
                    camera, 
                    renderer.ShadedTexture, 
                    renderer.GBuffers.DepthReadView, 
                    renderer.GBuffers.StencilReadView, 
                    renderer.GBuffers.ReadonlyDepthView
                    );

                postProcessorContext.EmissiveTexture = renderer.GBuffers.EmissiveView;
                
                // The flag tells the context whether to reorder commands; LastWriteView then holds
                // the chain's final output.
                postProcessorContext.Apply(postProcessorRegister.Commands, autoOrderPostProcessors);

                if (editorLayers != null && editorLayers.Count > 0)
                {
                    // Editor geometry is depth-tested against the scene's G-buffer depth while
                    // drawing onto the chain's output.
                    graphicsContext.PushFrameBuffer(FrameBuffer.FromDepthAndRenderViews(renderer.GBuffers.DepthWriteView, new[] { postProcessorContext.LastWriteView }));

                    layerContext.RenderPhase = RenderPhaseType.Overlay;
                    editorLayers.RenderAll(layerContext);

                    graphicsContext.PopFrameBuffer();
                }


                if (overlayLayers != null && overlayLayers.SliceCount > 0)
                {
                    // Overlays bind no depth view and use Camera.Default, so they draw over
                    // everything in screen space.
                    graphicsContext.PushFrameBuffer(FrameBuffer.FromRenderViews(new[] { postProcessorContext.LastWriteView }));

                    layerContext.PushCamera(Camera.Default);

                    overlayLayers.RenderAll(layerContext);
                    layerContext.PopCamera();
                    graphicsContext.PopFrameBuffer();
                }

                // The camera is detached in both branches before the result is returned.
                renderer.DetachCamera(layerContext, camera);

                return postProcessorContext.CurrentTexture;
            } 
            else {

                if (editorLayers != null && editorLayers.Count > 0)
                {
                    // With no commands, editor and overlay layers draw straight onto the shaded
                    // texture.
                    graphicsContext.PushFrameBuffer(FrameBuffer.FromDepthAndRenderViews(renderer.GBuffers.DepthWriteView, new[] { renderer.ShadedTextureWriteView }));
                    layerContext.RenderPhase = RenderPhaseType.Overlay;
                    editorLayers.RenderAll(layerContext);

                    graphicsContext.PopFrameBuffer();
                }
               
                if (overlayLayers != null && overlayLayers.SliceCount > 0)
                {

                    graphicsContext.PushFrameBuffer(FrameBuffer.FromRenderViews(new[] { renderer.ShadedTextureWriteView }));

                    layerContext.PushCamera(Camera.Default);

                    overlayLayers.RenderAll(layerContext);
                    layerContext.PopCamera();
                    graphicsContext.PopFrameBuffer();
                }


                renderer.DetachCamera(layerContext, camera);

                // The shaded texture is returned directly, since no post pass created a new
                // output.
                return renderer.ShadedTexture;
            }
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose<DefferedRenderer>( ref renderer);
            // Released through the factory that created it, which matches the global storage used
            // in the constructor.
            shaderCollectionFactory.Release(lightShaders);

        }        
    }
}
