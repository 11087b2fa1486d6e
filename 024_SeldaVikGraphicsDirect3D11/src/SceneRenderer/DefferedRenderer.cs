/*
 * Runs deferred shading on Direct3D 11. It keeps a G-buffer frame buffer and a half-float shaded
 * target sized by SetTargetBuffer. Each frame SetupLightsAndShadows sorts enabled lights into
 * three groups: shadow-casting spot and directional lights, lights with an intensity map, and
 * plain lights. It also renders one shadow map per shadow light. AttachLights gives the plain
 * lights to the light processor, and ApplyShading then pushes a fixed sequence of commands onto
 * the device's command encoder: prepare, unlit blit, G-buffer attach, environment, directional,
 * point, spot, light maps, shadow lights and clean up. Those commands share one
 * DefferedRenderState, the lists filled earlier and constant buffers bound at fixed slots.
 */
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Library.Graphics.Direct3D11.RenderScene;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Direct3D11 = SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using D3D = SharpDX.Direct3D;
using SharpDX.Direct3D;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class DefferedRenderer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DefferedLightsShaders lightShaders;
        DefferedLightsShadersRayDepth lightShadersRayDepth;
        StencilTestStates stencilStates;
        SceneLightProcessor lightProcessor;

        ScenePostProcessorRegisterContext postProcessorRegister;
        ScenePostProcessorContext postProcessorContext;

        /// <summary>
        /// G-buffer targets; SetTargetBuffer replaces them whenever the requested size differs from
        /// the current one.
        /// </summary>
        DefferedFrameBuffer frameBuffer;
        /// <summary>
        /// Lit result in R16G16B16A16_Float; the point light command writes to it through its
        /// unordered view, and the other passes render to it.
        /// </summary>
        RenderTargetWithReadView shadedTarget;

        /// <summary>
        /// Shadow parameters, bound at slot 9 for compute and pixel stages by SetupShadowLights.
        /// </summary>
        DynamicConstantBuffer shadowSettingsBuffer;
        /// <summary>
        /// Per-light data at slot 0; it is sized from SpotLight but also receives directional and
        /// point light data.
        /// </summary>
        DynamicConstantBuffer lightConstantBuffer;
        /// <summary>
        /// Volumetric parameters at slot 1, written only for volumetric directional shadow lights.
        /// </summary>
        DynamicConstantBuffer volumetricConstantBuffer;
        /// <summary>
        /// Intensity map parameters at slot 8, bound by SetupLightMaps.
        /// </summary>
        DynamicConstantBuffer lightMapConstantBuffer;

        /// <summary>
        /// Single state object handed to every light command, so Reset in ApplyShading and
        /// Apply/Restore around each draw affect all of them.
        /// </summary>
        DefferedRenderState currentState;

        CameraBinder cameraBinder = new CameraBinder();

        BlitUnlitRenderCommand blitUnlitCommand;
        EnvironmentMapRenderCommand environmentRenderCommand;
        DirectionalRenderCommand directionalRenderCommand;
        PointLightRenderCommand pointRenderCommand;
        SpotLightRenderCommand spotRenderCommand;

        /// <summary>
        /// Indexed by VolumetricSettings.DensityVolumeIndex; when empty, or when the chosen entry
        /// is null, the volumetric pass runs without a density volume.
        /// </summary>
        public Spread<Texture3dReadView> densityVolumes = new Spread<Texture3dReadView>(0);
        /// <summary>
        /// Indexed by IntensityMapSettings.IntensityTextureIndex; when empty, intensity map
        /// settings are ignored and those lights are shaded as plain lights.
        /// </summary>
        public Spread<Texture2dReadView> lightMaps = new Spread<Texture2dReadView>(0);

        /// <summary>
        /// Lights shaded by the light processor's batched passes; rebuilt by each
        /// SetupLightsAndShadows call.
        /// </summary>
        List<Light> nonShadowLights = new List<Light>();
        List<Light> mapLights = new List<Light>();
        /// <summary>
        /// View-projection per map light, at the same index as mapLights, which is how
        /// ApplyLightMap finds the matrix for a light.
        /// </summary>
        List<Matrix> lightmapviewprojection = new List<Matrix>();

        /// <summary>
        /// One pass per enabled shadow-casting spot or directional light; disposed and rebuilt on
        /// every SetupLightsAndShadows call.
        /// </summary>
        List<ShadowmapRenderPass> shadowPass = new List<ShadowmapRenderPass>();

        /// <summary>
        /// Tile parameters shared with the point light command and written from tileData during
        /// Prepare.
        /// </summary>
        DynamicConstantBuffer tileConstantBuffer;

        /// <summary>
        /// Render size as integers, as floats and as float reciprocals; it is filled by
        /// SetTargetBuffer, so it is all zero until that method runs.
        /// </summary>
        TileData tileData;

        /// <summary>
        /// Only graphicsDevice is null-checked; the shader sets are dereferenced right away while
        /// the light commands are built.
        /// </summary>
        public DefferedRenderer(Direct3D11GraphicsDevice graphicsDevice, DefferedLightsShaders lightShaders, DefferedLightsShadersRayDepth lightShadersRayDepth, StencilTestStates stencilStates)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            this.lightShaders = lightShaders;
            this.lightShadersRayDepth = lightShadersRayDepth;
            this.stencilStates = stencilStates;

            lightProcessor = new SceneLightProcessor(this.graphicsDevice);

            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext(this.graphicsDevice);


            // The same instance goes to the environment, directional, point and spot commands
            // below.
            currentState = new DefferedRenderState(this.stencilStates);

            shadowSettingsBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<ShadowData>();
            lightConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SpotLight>();
            volumetricConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<VolumetricData>();
            lightMapConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<LightMapData>();
            tileConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<TileData>();

            blitUnlitCommand = new BlitUnlitRenderCommand(this.graphicsDevice, this.stencilStates.NoBlendUnlit);
            environmentRenderCommand = new EnvironmentMapRenderCommand(this.graphicsDevice, this.lightShaders, currentState);
            directionalRenderCommand = new DirectionalRenderCommand(this.lightShaders.SimpleDirectional(), currentState);
            // The point command gets three shader variants plus the tile buffer; ApplyShading
            // picks between them through its Optimization property.
            pointRenderCommand = new PointLightRenderCommand(this.lightShaders.SimplePoint(), this.lightShaders.PointQuad(), this.lightShaders.PointTiled(), tileConstantBuffer, currentState);
            spotRenderCommand = new SpotLightRenderCommand(this.lightShaders.SimpleSpot(), currentState);




        }

        /// <summary>
        /// Must run before BeginGBufferPass and ApplyShading, since both dereference frameBuffer
        /// and shadedTarget. Calling it again with the same size keeps the existing targets.
        /// </summary>
        public void SetTargetBuffer(Size2 size)
        {
            if (frameBuffer != null)
            {
                if (frameBuffer.Size != size)
                {
                    // Both targets are released together so they never differ in size; the null
                    // checks below then recreate them.
                    Utilities.SafeDispose(ref frameBuffer);
                    Utilities.SafeDispose(ref shadedTarget);
                }
            }

            if (frameBuffer == null)
            {
                frameBuffer = new DefferedFrameBuffer(this.graphicsDevice, size, true);
            }


            if (shadedTarget == null)
            {
                // Creates a half-float RGBA target that also allows unordered access and wraps it
                // so read, render and unordered views are available; the local is disposed when
                // the using block ends.
                using (var target = graphicsDevice.ResourceFactory.CreateRenderTargetWithUavAccess(size , SharpDX.DXGI.Format.R16G16B16A16_Float, false))
                {
                    shadedTarget = RenderTargetWithReadView.FromRenderTarget(target, true);
                }
            }

            // Example: a 1920x1080 size gives width 1920, height 1080, fSize (1920, 1080) and
            // invfSize about (0.00052, 0.00093).
            tileData.width = (uint)size.Width;
            tileData.height = (uint)size.Height;
            tileData.fSize.X = (float)size.Width;
            tileData.fSize.Y = (float)size.Height;
            tileData.invfSize = 1.0f / tileData.fSize;
        }

        public DefferedFrameBuffer GBuffers => frameBuffer;
        /// <summary>
        /// Throws if SetTargetBuffer has not created shadedTarget yet.
        /// </summary>
        public Texture2dReadView ShadedTexture => shadedTarget.ReadView;

        public Texture2dRenderView ShadedTextureWriteView => shadedTarget.RenderView;



        /// <summary>
        /// Clears the G-buffer to black with depth 1.0 and binds the camera at the frame buffer
        /// size. The camera stays bound after EndGBufferPass until DetachCamera is called.
        /// </summary>
        public void BeginGBufferPass(Direct3D11GraphicsContext graphicsContext,  RenderLayerContext layerContext, Camera camera)
        {
            layerContext.RenderPhase = RenderPhaseType.GBuffer;

            layerContext.SetFrameBufferSize(graphicsContext, frameBuffer.Size);

            frameBuffer.BeginPass(graphicsContext, SharpDX.Color4.Black, 1.0f);

            cameraBinder.Begin(graphicsContext, layerContext, camera, frameBuffer.Size, camera.AutoAspectRatio);


        }

        public void EndGBufferPass(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext)
        {

            frameBuffer.EndPass(graphicsContext);

        }

        public void DetachCamera(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext, Camera camera)
        {
            cameraBinder.End(graphicsContext, layerContext, camera);
        }

        /// <summary>
        /// Runs as a queued command just before the per-light intensity map draws, and binds a
        /// linear-wrap sampler at slot 15.
        /// </summary>
        public void SetupLightMaps(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(lightMapConstantBuffer, 8, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachConstantBuffer(lightConstantBuffer, 0, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);

            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 15, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Runs as a queued command just before the per-shadow-light draws, so those draws find
        /// slots 9 and 1 already bound.
        /// </summary>
        public void SetupShadowLights(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(shadowSettingsBuffer, 9, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachConstantBuffer(volumetricConstantBuffer, 1, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);

        }

        /// <summary>
        /// Must run before AttachLights and ApplyShading, because it fills the lists both of them
        /// read. Disabled lights are skipped.
        /// </summary>
        public void SetupLightsAndShadows(Camera camera, IReadOnlyList<Spread<Light>> lights, Spread<RenderLayerItem> opaqueLayers, RenderLayerContext layerContext)
        {
            /* divide lights into Shadow Casting and nonShadowCasting , Textured and Non textured */
            for (int i = 0; i < shadowPass.Count; i++)
            {
                // Shadow passes from the previous frame are disposed before the list is rebuilt,
                // so each call owns a fresh set.
                shadowPass[i].Dispose();
            }
            shadowPass.Clear();

            lightmapviewprojection.Clear();

            nonShadowLights.Clear();
            mapLights.Clear();

            for (int i = 0; i < lights.Count; i++)
            {
                var li = lights[i];
                for (int j = 0; j < li.SliceCount; j++)
                {
                    if (li[j].Enabled)
                    {
                        // Point lights never get a shadow pass even when CastShadows is true; they
                        // fall through to the intensity map or plain branch.
                        if (li[j].LightType != LightType.Point && li[j].CastShadows == true)
                        {
                            /*Prepare shadow map process*/
                            if (li[j].LightType == LightType.Spot)
                            {
                                // Example: an enabled spot light with CastShadows true gets a
                                // shadow camera from GetSpotLightCamera(0.5f) and is left out of
                                // both mapLights and nonShadowLights.
                                Camera spotCam = li[j].GetSpotLightCamera(0.5f);

                                ShadowmapRenderPass shd = new ShadowmapRenderPass(graphicsDevice, li[j], spotCam);
                                shadowPass.Add(shd);
                            }
                            if (li[j].LightType == LightType.Directional)
                            {
                                Camera cam;
                                // Camera fit mode builds the orthographic shadow camera from the
                                // view-projection of the camera argument; any other mode fits the
                                // light's user bounding box instead.
                                if (li[j].ShadowMapSettings.FitMode == ShadowFitMode.Camera)
                                {
                                    cam = ShadowMapUtilities.CreateOrthographicShadowCamera(li[j].Direction, camera.ViewMatrix *camera.ProjectionMatrix, li[j].ShadowMapSettings.InflateBounds);
                                }
                                else
                                {
                                    cam = ShadowMapUtilities.CreateOrthographicShadowCamera(li[j].Direction, li[j].ShadowMapSettings.FitUserBoundingBox, li[j].ShadowMapSettings.InflateBounds);
                                }

                                ShadowmapRenderPass shd = new ShadowmapRenderPass(graphicsDevice, li[j], cam);
                                shadowPass.Add(shd);
                            }
                        }
                        else
                        {
                            // A light counts as intensity-mapped only while lightMaps has entries;
                            // otherwise it becomes a plain light.
                            if (li[j].IntensityMapSettings.Enabled && lightMaps.SliceCount > 0)
                            {
                                mapLights.Add(li[j]);
                            }
                            else
                            {
                                nonShadowLights.Add(li[j]);
                            }
                        }
                    }

                }
            }

            // Builds lightmapviewprojection alongside mapLights. Spot and directional lights reuse
            // the shadow camera construction used above, but the directional fit uses
            // layerContext.Camera rather than the camera argument.
            for (int i = 0; i < mapLights.Count; i++)
            {
                var li = mapLights[i];

                if (li.LightType == LightType.Spot)
                {
                    Camera spotCam = li.GetSpotLightCamera(0.5f);
                    lightmapviewprojection.Add(spotCam.ViewMatrix * spotCam.ProjectionMatrix);
                }
                if (li.LightType == LightType.Directional)
                {
                    Camera cam;
                    if (li.ShadowMapSettings.FitMode == ShadowFitMode.Camera)
                    {
                        cam = ShadowMapUtilities.CreateOrthographicShadowCamera(li.Direction, layerContext.Camera.ViewMatrix * layerContext.Camera.ProjectionMatrix, li.ShadowMapSettings.InflateBounds);
                    }
                    else
                    {
                        cam = ShadowMapUtilities.CreateOrthographicShadowCamera(li.Direction, li.ShadowMapSettings.FitUserBoundingBox, li.ShadowMapSettings.InflateBounds);
                    }
                    lightmapviewprojection.Add(cam.ViewMatrix * cam.ProjectionMatrix);
                }
                if(li.LightType == LightType.Point)
                {
                    // Point lights get an identity matrix, which keeps this list lined up with
                    // mapLights.
                    lightmapviewprojection.Add(Matrix.Identity);
                }
            }
            /* Render shadow maps */

            for (int i = 0; i < shadowPass.Count; i++)
            {
                // Shadow maps are rendered right away against the opaque layers, before
                // ApplyShading queues any shading command that samples them.
                shadowPass[i].Render(graphicsDevice.CommandEncoder, layerContext, opaqueLayers);

            }

        }


        /// <summary>
        /// Only nonShadowLights and the frustum reach the light processor. Shadow and map lights
        /// are drawn by their own per-light passes instead.
        /// </summary>
        public void AttachLights(Direct3D11GraphicsContext graphicsContext, Spread<RenderLayerItem> opaqueLayers, RenderLayerContext layerContext, IReadOnlyList<Spread<Light>> lights,
            BoundingFrustum frustum)
        {
            lightProcessor.ApplyCulledLights(nonShadowLights, frustum);
        }


        /// <summary>
        /// Draws one shadow-casting light into the shaded target, using shadowPass entry i. It runs
        /// inside a queued delegate after SetupShadowLights has bound the shadow and volumetric
        /// buffers.
        /// </summary>
        private void ApplyShadowLight(Direct3D11GraphicsContext graphicsContext , int i)
        {
            var sp = shadowPass[i];

            var li = shadowPass[i].Light;
            var sm = shadowPass[i].ShadowMap;

            // Example: a 1024x1024 shadow map gives shadowMapSize (1024, 1024, 0.000977,
            // 0.000977). Like every matrix uploaded here, the view-projection is transposed before
            // writing.
            var data = new ShadowData()
            {
                FilterWidth = li.ShadowMapSettings.FilterWidth,
                InverseShadowStrength = 0,
                ShadowBias = li.ShadowMapSettings.Bias,
                shadowMapSize = new Vector4((float)sm.Size.Width, (float)sm.Size.Height, 1.0f / (float)sm.Size.Width, 1.0f / (float)sm.Size.Height),
                shadowViewProjection = Matrix.Transpose(sp.ViewProjection)
            };

            graphicsContext.WriteConstantBuffer(shadowSettingsBuffer, ref data);

            // The else branch handles spot lights, since only spot and directional lights get
            // shadow passes.
            if (li.LightType == LightType.Directional)
            {
                var dirlight = li.GetDirectionalForInterop();
                graphicsContext.WriteConstantBuffer(lightConstantBuffer, ref dirlight);

                // An intensity-mapped shadow light projects its map with the shadow camera's
                // view-projection. The map goes to pixel slot 0, and a combined light-map shadow
                // shader is selected.
                if (li.IntensityMapSettings.Enabled && lightMaps.SliceCount > 0)
                {
                    var map = lightMaps[li.IntensityMapSettings.IntensityTextureIndex];


                    var lData = new LightMapData()
                    {
                        textureMapIntensity = li.IntensityMapSettings.IntensityFactor,
                        textureMapTransform = Matrix.Transpose(li.IntensityMapSettings.TextureTilingTransform),
                        textureMapViewProjection = Matrix.Transpose(sp.ViewProjection),
                    };

                    graphicsContext.WriteConstantBuffer(lightMapConstantBuffer, ref lData);
                    graphicsContext.ResourceBindings.AttachTextureReadView(map, 0, ResourceBindingStageFlags.Pixel);
                    graphicsContext.SetPipelineState(lightShaders.DirectionalLightMap_Shadow(li.IntensityMapSettings.Mode, li.ShadowMapSettings.Filter));

                }
                else
                {
                    graphicsContext.SetPipelineState(lightShaders.DirectionalShadow(li.ShadowMapSettings.Filter));
                }
            }
            else
            {
                var spotlight = li.GetSpotLightForInterop();
                graphicsContext.WriteConstantBuffer(lightConstantBuffer, ref spotlight);

                if (li.IntensityMapSettings.Enabled && lightMaps.SliceCount > 0)
                {
                    var map = lightMaps[li.IntensityMapSettings.IntensityTextureIndex];

                    var lData = new LightMapData()
                    {
                        textureMapIntensity = li.IntensityMapSettings.IntensityFactor,
                        textureMapTransform = Matrix.Transpose(li.IntensityMapSettings.TextureTilingTransform),
                        textureMapViewProjection = Matrix.Transpose(sp.ViewProjection),
                    };

                    graphicsContext.WriteConstantBuffer(lightMapConstantBuffer, ref lData);

                    graphicsContext.ResourceBindings.AttachTextureReadView(map, 0, ResourceBindingStageFlags.Pixel);
                    graphicsContext.SetPipelineState(lightShaders.SpotLightMap_Shadow(li.IntensityMapSettings.Mode, li.ShadowMapSettings.Filter));

                }
                else
                {
                    graphicsContext.SetPipelineState(lightShaders.SpotShadow(li.ShadowMapSettings.Filter));

                }

            }

            /* Select the sampler */
            if (li.ShadowMapSettings.Filter == ShadowFilter.None)
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointShadowSampler), 0, ResourceBindingStageFlags.Pixel);
            }
            else if (li.ShadowMapSettings.Filter == ShadowFilter.PcfGather3x3)
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointComparisonShadowSampler), 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointShadowSampler), 1, ResourceBindingStageFlags.Pixel);
            }

            else if (li.ShadowMapSettings.Filter == ShadowFilter.ContactHardening)
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointShadowSampler), 0, ResourceBindingStageFlags.Pixel);
            }

            else
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointShadowSampler), 1, ResourceBindingStageFlags.Pixel);
            }

            // The shadow map is bound at pixel slot 90, apart from the low slots used for the
            // intensity map and density volume.
            graphicsContext.ResourceBindings.AttachTextureReadView(sm, 90, ResourceBindingStageFlags.Pixel);




            // Three vertices are drawn with the null layout and triangle list set in Prepare. That
            // makes one triangle whose positions come only from the vertex shader, inside the
            // shared state's Apply/Restore pair.
            currentState.Apply(graphicsContext);

            graphicsContext.DrawPoints(3, 0);

            currentState.Restore(graphicsContext);

            /* Apply baked Volumetric Lights */
            if (li.VolumetricSettings.Enabled && li.LightType == LightType.Directional)
            {
                VolumetricData vdata = new VolumetricData();
                vdata.densityVolumeFactor = li.VolumetricSettings.DensityVolumeFactor;
                vdata.scatteringFactor = li.VolumetricSettings.ScatteringFactor;
                vdata.VolumeDensityTransform = Matrix.Transpose(li.VolumetricSettings.VolumeDensityTransform);
                vdata.lightIntensityModifier = li.VolumetricSettings.LightIntensityModifier;

                graphicsContext.WriteConstantBuffer(volumetricConstantBuffer, ref vdata);
                // This replaces whatever sampler the filter selection bound at slot 0.
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointShadowSampler), 0, ResourceBindingStageFlags.Pixel);
                bool volDensity = li.VolumetricSettings.EnableDensityVolume && densityVolumes.SliceCount > 0;
                if (volDensity)
                {
                    // The density volume goes to pixel slot 0, replacing the intensity map bound
                    // there earlier.
                    var vol = densityVolumes[li.VolumetricSettings.DensityVolumeIndex];
                    if (vol != null)
                    {
                        graphicsContext.ResourceBindings.AttachTextureReadView(vol, 0, ResourceBindingStageFlags.Pixel);
                    }
                    else
                    {
                        // A null entry picks the shader variant without density instead of binding
                        // nothing.
                        volDensity = false; /* Disable the density , if Selected Volume is null */
                    }
                }
                var vStep = li.VolumetricSettings.rayStepCount;

                // rayStepCount is cast directly to the StepCount enum to choose the ray-depth
                // shader.
                graphicsContext.SetPipelineState(lightShadersRayDepth.Directional(volDensity, (DefferedLightsShadersRayDepth.StepCount)vStep));
                // The AddAll state is pushed and popped around the draw so it covers only the
                // volumetric draw.
                graphicsContext.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll)); 
                graphicsContext.DrawPoints(3,0);
                graphicsContext.PopState();

                // Frees slot 0 so the next light starts from an empty texture binding there.
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            }
        }
        /// <summary>
        /// Draws the intensity-mapped light at index. It reads mapLights and
        /// lightmapviewprojection, which SetupLightsAndShadows filled in matching order, and relies
        /// on SetupLightMaps having bound slots 8, 0 and 15.
        /// </summary>
        void ApplyLightMap(Direct3D11GraphicsContext graphicsContext ,int index)
        {
            currentState.Apply(graphicsContext);

            var li = mapLights[index];
            var map = lightMaps[li.IntensityMapSettings.IntensityTextureIndex];
            var lData = new LightMapData()
            {
                textureMapIntensity = li.IntensityMapSettings.IntensityFactor,
                textureMapTransform = Matrix.Transpose(li.IntensityMapSettings.TextureTilingTransform),
                textureMapViewProjection = Matrix.Transpose(lightmapviewprojection[index]),
            };

            graphicsContext.WriteConstantBuffer(lightMapConstantBuffer, ref lData);
            graphicsContext.ResourceBindings.AttachTextureReadView(map, 0, ResourceBindingStageFlags.Pixel);

            // Anything that is neither directional nor spot is treated as a point light.
            if (li.LightType == LightType.Directional)
            {
                var dirlight = li.GetDirectionalForInterop();
                graphicsContext.WriteConstantBuffer(lightConstantBuffer, ref dirlight);
                graphicsContext.SetPipelineState(lightShaders.DirectionalLightMap(li.IntensityMapSettings.Mode));
            }
            else if (li.LightType == LightType.Spot)
            {
                var spotilight = li.GetSpotLightForInterop();
                graphicsContext.WriteConstantBuffer(lightConstantBuffer, ref spotilight);
                graphicsContext.SetPipelineState(lightShaders.SpotLightMap(li.IntensityMapSettings.Mode));
            }
            else
            {
                var pointlight = li.GetPointLightForInterop();
                graphicsContext.WriteConstantBuffer(lightConstantBuffer, ref pointlight);
                graphicsContext.SetPipelineState(lightShaders.PointLightMap(li.IntensityMapSettings.Mode));
            }

            graphicsContext.DrawPoints(3, 0);

            // The map is unbound from slot 0 after the draw so the next pass does not see it.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            currentState.Restore(graphicsContext);
        }


        /// <summary>
        /// First queued shading command. The shaded target becomes the render target, with the
        /// G-buffer's read-only depth attached. Light data and tile data are uploaded, the target
        /// is cleared to black, and the null layout is set that all later three-vertex draws rely
        /// on.
        /// </summary>
        private void Prepare(Direct3D11GraphicsContext graphicsContext)
        {
            var pair = FrameBufferView.FromDepthAndRenderViews(GBuffers.ReadonlyDepthView, new Texture2dRenderView[] { shadedTarget.RenderView });
            lightProcessor.Write(graphicsContext);

            lightProcessor.Attach(graphicsContext);

            graphicsContext.WriteConstantBuffer(tileConstantBuffer, tileData);


            // This push is matched by the PopFrameBuffer in CleanUp, the last command ApplyShading
            // queues.
            graphicsContext.PushFrameBuffer(pair);
            graphicsContext.ClearRenderTarget(shadedTarget.RenderView, SharpDX.Color.Black);
            graphicsContext.AttachNullLayout(D3D.PrimitiveTopology.TriangleList);
        }
        /// <summary>
        /// Queued after the unlit blit and before the first lighting pass, so every lighting
        /// command can read the G-buffers.
        /// </summary>
        private void AttachGuffers(Direct3D11GraphicsContext graphicsContext)
        {
            GBuffers.AttachGBuffersForRead(graphicsContext);
        }

        private void CleanUp(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.PopFrameBuffer();
        }

        /// <summary>
        /// Not queued by ApplyShading; the caller unbinds the G-buffers itself after the shading
        /// commands have run.
        /// </summary>
        public void DetachGBuffers(Direct3D11GraphicsContext graphicsContext)
        {
            GBuffers.DetachGBuffersForRead(graphicsContext);
        }

        /// <summary>
        /// Queues the whole lighting sequence, and each command depends on state set by the ones
        /// before it. The batched passes are skipped when the light processor reports zero lights
        /// of their type, and the environment pass is skipped when environmentMap is null.
        /// </summary>
        public void ApplyShading(Texture2dReadView environmentMap , Texture2dReadView irradianceMap , SceneRenderOptions renderOptions)
        {
            

            // Resets the state shared by all light commands before any of them is queued.
            currentState.Reset();
            {
                var prepareCommand = new GraphicsCommand()
                {
                    Id = Guid.Empty,
                    Name = "Prepare Data",
                    Task = Prepare
                };
                graphicsDevice.CommandEncoder.PushCommand(ref prepareCommand);

                /*BlitUnlit Pass*/
                {
                    
                    blitUnlitCommand.SetResources(GBuffers.DiffuseRoughView);
                    graphicsDevice.CommandEncoder.PushBaseCommand(blitUnlitCommand);
                }

                var attachCommand = new GraphicsCommand()
                {
                    Id = Guid.Empty,
                    Name = "Attach GBuffers",
                    Task = AttachGuffers
                };
                graphicsDevice.CommandEncoder.PushCommand(ref attachCommand);

                /*Apply Environment Map*/
                {
                   if(environmentMap != null)
                    {
                        environmentRenderCommand.SetResources(environmentMap, irradianceMap);
                        graphicsDevice.CommandEncoder.PushBaseCommand(environmentRenderCommand);
                    }
                }


                /*Apply Directional Light*/
                {
                    if(lightProcessor.DirectionalLightCount > 0)
                    {
                        graphicsDevice.CommandEncoder.PushBaseCommand(directionalRenderCommand);
                    }
                }


                /*Apply Point Light*/
                {
                    if (lightProcessor.PointLightCount > 0)
                    {
                        pointRenderCommand.Optimization = renderOptions.PointLightOptimization;
                        // The point pass uses the size stored by SetTargetBuffer and writes
                        // through the shaded target's unordered view.
                        pointRenderCommand.RenderSize = new SharpDX.Size2((int)tileData.width, (int)tileData.height);
                        pointRenderCommand.TextureUnorderedView = shadedTarget.UnorderedView;
                        pointRenderCommand.LightCount = lightProcessor.PointLightCount;

                        graphicsDevice.CommandEncoder.PushBaseCommand(pointRenderCommand);
                    }
                }

                /*Apply Spot Light*/
                {
                    if(lightProcessor.SpotLightCount > 0)
                    {
                        graphicsDevice.CommandEncoder.PushBaseCommand(spotRenderCommand);
                    }
                }


                var lightMapSetupCommand = new GraphicsCommand()
                {
                    Id = Guid.Empty,
                    Name = "Setup Light maps",
                    Task = SetupLightMaps
                };
                graphicsDevice.CommandEncoder.PushCommand(ref lightMapSetupCommand);


                /*Apply Light Map*/
                {
                    for (int i = 0; i < mapLights.Count; i++)
                    {
                        // Each delegate captures its own copy of the index; capturing the loop
                        // variable would give every delegate the loop's final value.
                        int j = i;
                        // The delegates read mapLights when they run, so the list must not change
                        // between ApplyShading and execution.
                        graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Light map :" + i.ToString(), (Direct3D11GraphicsContext ctx) =>
                        {
                            ApplyLightMap(ctx, j);
                        });
                    }
                }


                var shadowSetupCommand = new GraphicsCommand()
                {
                    Id = Guid.Empty,
                    Name = "Setup Shadow maps",
                    Task = SetupShadowLights
                };
                graphicsDevice.CommandEncoder.PushCommand(ref shadowSetupCommand);
                /* Apply Shadow maps*/
                {
                    for (int i = 0; i < shadowPass.Count; i++)
                    {
                        int j = i;
                        // As with light maps, each shadow delegate indexes shadowPass when it
                        // runs, so SetupLightsAndShadows must not rebuild that list first.
                        graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Shadow light :" + i.ToString(), (Direct3D11GraphicsContext ctx) =>
                        {
                            ApplyShadowLight(ctx, j);
                        });
                    }
                }

                var cleanUpCommand = new GraphicsCommand()
                {
                    Id = Guid.Empty,
                    Name = "Clean Up",
                    Task = CleanUp
                };
                graphicsDevice.CommandEncoder.PushCommand(ref cleanUpCommand);


            }


        }



        /// <summary>
        /// Undoes the light processor bindings made during Prepare.
        /// </summary>
        public void DetachLights(Direct3D11GraphicsContext graphicsContext)
        {
            lightProcessor.Detach(graphicsContext);
        }


        /// <summary>
        /// Releases the targets, the light processor, the constant buffers, the environment and
        /// blit commands, and the current shadow passes. The device and shader sets passed to the
        /// constructor are not disposed here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref frameBuffer);
            Utilities.SafeDispose(ref shadedTarget);
            Utilities.SafeDispose(ref lightProcessor);

            Utilities.SafeDispose(ref volumetricConstantBuffer);
            Utilities.SafeDispose(ref lightConstantBuffer);
            Utilities.SafeDispose(ref shadowSettingsBuffer);
            Utilities.SafeDispose(ref lightMapConstantBuffer);
            Utilities.SafeDispose(ref tileConstantBuffer);

            environmentRenderCommand.Dispose();
            blitUnlitCommand.Dispose();

            for (int i = 0; i < shadowPass.Count; i++)
            {
                shadowPass[i].Dispose();
            }
            shadowPass.Clear();

        }

        /// <summary>
        /// The comments give 64 + 16 + 12 = 92 bytes, written to slot 9 once per shadow light.
        /// </summary>
        struct ShadowData
        {
            /*64 bytes*/
            public Matrix shadowViewProjection;
            /*16 bytes*/
            public Vector4 shadowMapSize;
            /*4 *3 = 12*/
            public float ShadowBias;
            public float InverseShadowStrength;
            public float FilterWidth;
        }

        /// <summary>
        /// The comments give 64 + 12 = 76 bytes, written to slot 1 only for volumetric directional
        /// lights.
        /// </summary>
        struct VolumetricData
        {
            /*64 bytes*/
            public Matrix VolumeDensityTransform;
            /*4 bytes each*/
            public float scatteringFactor;
            public float densityVolumeFactor;
            public float lightIntensityModifier;

        }

        /// <summary>
        /// The comments give 64 + 64 + 4 = 132 bytes, written to slot 8 per intensity-mapped light.
        /// </summary>
        struct LightMapData
        { 
            /*64 bytes*/
            public Matrix textureMapViewProjection;
            /*64 bytes*/
            public Matrix textureMapTransform;
            /*4 bytes*/
            public float textureMapIntensity;
        }

        /// <summary>
        /// Two uints and two Vector2 values make 24 bytes: the integer render size, the float size
        /// and its reciprocal.
        /// </summary>
        struct TileData
        {
            public uint width;
            public uint height;
            public Vector2 fSize;
            public Vector2 invfSize;
        }
    }
}
