/*
 * Records the inputs of a physically based specular render layer and later draws each geometry
 * slice with its own material, textures and world matrix. SolidColor only stores its arguments in
 * fields and returns a command wrapping Draw, so drawing happens later and uses whatever the most
 * recent SolidColor call stored. Draw binds the shared constant buffers and sampler once. Then,
 * for each slice, it builds renderer options from which textures are present, picks a G-buffer or
 * forward pipeline, adds tessellation stages when a tesselator is enabled, writes the material
 * constants and draws. The constructor creates the buffers and shader collections, and Dispose
 * frees them.
 */
using System;
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class PbrSpecularSimple : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        // Shaders
        DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Holds one Vector2 of texture tiling for vertex slot 1, rewritten before each slice is
        /// drawn; materialBuffer holds a cbMaterial for pixel slot 0.
        /// </summary>
        DynamicConstantBuffer texTilingBuffer;
        /// <summary>
        /// Forward pipelines, used in every render phase except GBuffer.
        /// </summary>
        PbrShadersSelector shaders;
        /// <summary>
        /// G-buffer writing pipelines, chosen only when the phase is GBuffer.
        /// </summary>
        GBufferWriteShaders deferredShaders;
        /// <summary>
        /// Gives the vertex binding context for a set of options and is passed to both pipeline
        /// lookups.
        /// </summary>
        GeometryVertexFetchShaders vertexFetch;

        public PbrSpecularSimple(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails before any resource is created, so a null device leaves nothing to dispose.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Sized from cbMaterial, so that struct's field order and layout decide the buffer's
            // contents.
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
            texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            // Each collection created here is released in Dispose, so adding one means adding its
            // Release there too.
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PbrShadersSelector>(SchaderCollectionStorage.Default);
            vertexFetch = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
            deferredShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GBufferWriteShaders>(SchaderCollectionStorage.Default);
        }

        #region Commands

        /// <summary>
        /// Stores every input and returns a command bound to Draw; nothing is validated or drawn
        /// here.
        /// </summary>
        [MetadataAttribute("flt.library.graphics.direct3d11.forward.pbrspecularsimple", "PbrSpecular", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
            Spread<Geometry> geometry,
            Spread<Matrix> transforms,
            IDirect3D11Tesselator tesselator,
            bool flatNormals,
            bool disableFaceCulling,
            bool flipNormals,
            Spread<Color4> emissiveColor,
            Spread<Color4> diffuseColor,
            Spread<Color4> specularColor,
            Spread<float> roughness,
            Spread<float> reflectionIntensity,
            Spread<float> ambientIntensity,
            Spread<float> aoFactor,
            Spread<Vector2> textureTiling,
            Spread<Texture2dReadView> diffuseTexture,
            Spread<Texture2dReadView> roughnessTexture,
            Spread<Texture2dReadView> specularTexture,
            Spread<Texture2dReadView> normalMapTexture,
            Spread<Texture2dReadView> emissiveTexture)
        {
            this.geometry = geometry;
            this.transforms = transforms;
            this.tesselator = tesselator;
            this.flatNormals = flatNormals;
            this.disableFaceCulling = disableFaceCulling;
            this.flipNormals = flipNormals;
            this.emissiveColor = emissiveColor;
            this.diffuseColor = diffuseColor;
            this.specularColor = specularColor;
            this.roughness = roughness;
            this.reflectionInstensity = reflectionIntensity;
            this.ambientInstensity = ambientIntensity;
            this.aoFactor = aoFactor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;
            this.roughnessTexture = roughnessTexture;
            this.specularTexture = specularTexture;
            this.normalMapTexture = normalMapTexture;
            this.emissiveTexture = emissiveTexture;

            // Draw is an instance method, so the returned item reads these fields when it runs,
            // not the values they had at this call.
            return RenderLayerItem.Command("Pbr Specular", Draw);
        }


        /// <summary>
        /// Inputs captured by SolidColor and read by Draw; each SolidColor call overwrites all of
        /// them.
        /// </summary>
        Spread<Geometry> geometry;
        Spread<Matrix> transforms;
        IDirect3D11Tesselator tesselator;
        bool flatNormals;
        bool disableFaceCulling;
        bool flipNormals;
        Spread<Color4> emissiveColor;
        /// <summary>
        /// Marks opaque white (1,1,1,1) as the default diffuse color.
        /// </summary>
        [DefaultAttribute(new float[]{1,1,1,1})]
        Spread<Color4> diffuseColor;
        Spread<Color4> specularColor;
        Spread<float> roughness;
        Spread<float> reflectionInstensity;
        Spread<float> ambientInstensity;
        Spread<float> aoFactor;
        /// <summary>
        /// Marks (1,1) as the default tiling.
        /// </summary>
        [DefaultAttribute(new float[]{1,1})]
        Spread<Vector2> textureTiling;
        Spread<Texture2dReadView> diffuseTexture;
        Spread<Texture2dReadView> roughnessTexture;
        Spread<Texture2dReadView> specularTexture;
        Spread<Texture2dReadView> normalMapTexture;
        Spread<Texture2dReadView> emissiveTexture;

        void Draw(RenderLayerContext layerContext)
        {
            // The loop count comes only from these eight spreads; aoFactor, textureTiling and the
            // texture spreads are indexed with the same i without being counted.
            int spreadmax = SpreadUtilities.SpreadMax(
                this.geometry,
                this.transforms,
                this.emissiveColor,
                this.diffuseColor,
                this.specularColor,
                this.roughness,
                this.reflectionInstensity,
                this.ambientInstensity);

            var imd = layerContext.GraphicsContext;
            var whiteTexture = graphicsDevice.DefaultTextures.WhiteTexture;

            // Bound once for all slices; only their contents change per slice, through
            // WriteConstantBuffer in the loop.
            imd.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            imd.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

            // One linear-clamp sampler at pixel slot 0 is the only sampler this method binds.
            imd.ResourceBindings.AttachSampler(
                graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                0,
                ResourceBindingStageFlags.Pixel);

            // With no geometry nothing is drawn, though the buffers and sampler above are already
            // attached.
            if (geometry != null)
            {
                if (tesselator != null && tesselator.Enabled)
                {
                    // Setup runs once before the loop and Clean once after it, while Apply runs
                    // per slice with its index.
                    tesselator.Setup(layerContext.GraphicsContext);
                }

                // The rasterizer state is set directly on the SharpDX device context, and
                // RestoreState after the loop is called only when this branch ran.
                if (disableFaceCulling)
                {
                    var rasterizerState = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
                    ((SharpDX.Direct3D11.DeviceContext)layerContext.GraphicsContext).Rasterizer.State = rasterizerState;
                }

                for (int i = 0; i < spreadmax; i++)
                {
                    var geometryRenderOptions = new GeometryRendererOptions();
                    // A normal map on this slice turns on normal mapping; the same null test feeds
                    // NormalMapEnabled below.
                    geometryRenderOptions.NormalMappingEnabled = normalMapTexture[i] != null;
                    geometryRenderOptions.FlipNormals = flipNormals;
                    // This is true only when a tesselator is supplied and enabled, matching when
                    // the hull and domain stages are added.
                    geometryRenderOptions.TesselationEnabled = tesselator != null && tesselator.Enabled;

                    geometryRenderOptions.ShadingModel = SeldaVik.Core.Graphics.Lights.ShadingModel.PbrSpecular;

                    // Textures go to pixel slots 0 to 4 as diffuse, specular, roughness, normal
                    // map and emissive; null entries are attached too, and the matching flags
                    // below are passed to the pipeline lookup.
                    imd.ResourceBindings.AttachTextureReadView(diffuseTexture[i],
                        0,
                        ResourceBindingStageFlags.Pixel);

                    imd.ResourceBindings.AttachTextureReadView(specularTexture[i],
                        1,
                        ResourceBindingStageFlags.Pixel);

                    imd.ResourceBindings.AttachTextureReadView(roughnessTexture[i],
                        2,
                        ResourceBindingStageFlags.Pixel);

                    imd.ResourceBindings.AttachTextureReadView(normalMapTexture[i],
                        3,
                        ResourceBindingStageFlags.Pixel);

                    imd.ResourceBindings.AttachTextureReadView(emissiveTexture[i],
                        4,
                        ResourceBindingStageFlags.Pixel);

                    imd.ResourceBindings.AttachTextureReadView(normalMapTexture[i],
                        3,
                        ResourceBindingStageFlags.Pixel);

                    // A slice with only a normal map gets NormalMapEnabled true and the other four
                    // flags false, so TexturingEnabled below is still true.
                    var texmapopt = new TextureMapOptions()
                    {
                        DiffuseEnabled = diffuseTexture[i] != null,
                        EmissiveEnabled = emissiveTexture[i] != null,
                        NormalMapEnabled = normalMapTexture[i] != null,
                        RoughnessEnabled = roughnessTexture[i] != null,
                        SpecularMetalEnabled = specularTexture[i] != null
                    };

                    geometryRenderOptions.TexturingEnabled = texmapopt.DiffuseEnabled ||
                        texmapopt.EmissiveEnabled ||
                        texmapopt.NormalMapEnabled ||
                        texmapopt.RoughnessEnabled ||
                        texmapopt.SpecularMetalEnabled;

                    // The binding context is fetched after TexturingEnabled is set, so it is
                    // built from options with that flag.
                    var geomvs = vertexFetch.GetBindingContext(geometryRenderOptions);

                    // GBuffer uses the deferred collection; every other phase, Editor and
                    // ShadowMap included, uses the forward one.
                    var pipeline = layerContext.RenderPhase == RenderPhaseType.GBuffer ?
                        deferredShaders.GetPipeline(vertexFetch, geometryRenderOptions, texmapopt) :
                        shaders.GetPipeline(vertexFetch, geometryRenderOptions, texmapopt);

                    if (tesselator != null && tesselator.Enabled)
                    {
                        // Replaces the pipeline with one that also carries the tesselator's hull
                        // and domain shaders, under the same condition as TesselationEnabled
                        // above.
                        pipeline = pipeline.WithTesselation(tesselator.HullShader, tesselator.DomainShader);
                    }

                    imd.SetPipelineState(pipeline);

                    // Called after SetPipelineState so the removal applies to the pipeline just
                    // set for these two phases.
                    if (layerContext.RenderPhase == RenderPhaseType.Editor ||
                        layerContext.RenderPhase == RenderPhaseType.ShadowMap)
                    {
                        imd.DisablePixelShader();
                    }

                    if (tesselator != null)
                    {
                        // Called whenever a tesselator exists, even if it is not enabled, and
                        // receives the slice index.
                        tesselator.Apply(layerContext.GraphicsContext, i);
                    }

                    // A new material is built per slice and filled only if the geometry attaches.
                    var materialBuff = new cbMaterial();

                    // If the geometry can't be attached with this binding context, the slice is
                    // skipped and no constants or world matrix are written for it.
                    if (imd.TryAttachGeometry(geometry[i], geomvs))
                    {
                        if (tesselator != null && tesselator.Enabled)
                        {
                            // Set after attaching the geometry so the tesselator's topology is the
                            // one in effect for this slice's draw.
                            imd.SetPrimitiveTopology(tesselator.Topology);
                        }

                        materialBuff.ambientIntensity = ambientInstensity[i];
                        materialBuff.ambientOcclusionFactor = aoFactor[i];
                        // ToVector3 drops alpha, so a diffuse color of (1, 0.5, 0, 0.3) is sent as
                        // (1, 0.5, 0).
                        materialBuff.diffuseColor = diffuseColor[i].ToVector3();
                        materialBuff.emissiveColor = emissiveColor[i].ToVector3();
                        materialBuff.reflectionIntensity = reflectionInstensity[i];
                        materialBuff.roughness = roughness[i];
                        materialBuff.specularColor = specularColor[i].ToVector3();

                        // Both buffers are written before the draw, and the tiling value reaches
                        // the vertex stage through slot 1.
                        imd.WriteConstantBuffer(materialBuffer, ref materialBuff);
                        imd.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);

                        // The world matrix for slice i is set before that slice is drawn.
                        layerContext.SetWorldMatrix(imd, ref transforms.GetSliceRef(i));

                        geometry[i].Draw(imd);
                    }
                }

                if (tesselator != null)
                {
                    tesselator.Clean(layerContext.GraphicsContext);
                }

                if (disableFaceCulling)
                {
                    imd.RestoreState();
                }

                // Detaches the pixel-stage views from slot 0, count 5, matching the five texture
                // slots 0 to 4 used in the loop.
                imd.ResourceBindings.DetachResourceReadViews(
                    0,
                    5,
                    ResourceBindingStageFlags.Pixel);
            }

        }

        #endregion

        /// <summary>
        /// Each Vector3 is followed by one float, so every pair fills a 16-byte constant register
        /// under HLSL packing rules, and ambientIntensity starts a fourth register; reordering
        /// fields would change these values' byte offsets in the buffer.
        /// </summary>
        struct cbMaterial
        {
            public Vector3 emissiveColor;
            public float roughness;

            public Vector3 diffuseColor;
            public float ambientOcclusionFactor;

            public Vector3 specularColor;
            public float reflectionIntensity;
            public float ambientIntensity;
        }

        #region Dispose

        /// <summary>
        /// Disposes both constant buffers and returns each shader collection to the factory that
        /// created it in the constructor.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetch);
        }

        #endregion
    }
}
