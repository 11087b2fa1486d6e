/*
 * Draws a spread of geometries with a physically based metallic material as a render-layer
 * command. SolidColor only copies its inputs into fields and returns a command wrapping Draw, so
 * Draw later renders whatever the most recent SolidColor call stored. The constructor creates two
 * dynamic constant buffers, three shared shader collections and a five-slot pixel texture table,
 * and Dispose releases them. For each slice, Draw works out which textures are present, picks the
 * G-buffer or forward pipeline from the render phase, optionally adds tessellation, writes the
 * material constants and issues the draw.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// One instance holds one set of inputs at a time: SolidColor overwrites every field below, and
    /// the Draw callback it returns reads them when the layer runs, so two commands taken from the
    /// same instance both draw the latest inputs.
    /// </summary>
    [ServiceImporter]
    public class PbrMetallicSimple: IDisposable
    {

        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds one cbMaterial, rewritten for every slice just before its draw and bound to
        /// pixel-stage constant slot 0.
        /// </summary>
        DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Holds a single Vector2 texture tiling, rewritten per slice and bound to vertex-stage
        /// constant slot 1.
        /// </summary>
        DynamicConstantBuffer texTilingBuffer;
        PbrShadersSelector shaders;
        GeometryVertexFetchShaders vertexFetch;
        GBufferWriteShaders deferredShaders;

        /// <summary>
        /// Five pixel shader resources starting at slot 0; Draw refills all five entries for each
        /// slice before attaching the table.
        /// </summary>
        ResourceBindingTable texturesTable;

        Spread<Geometry> geometry;
        Spread<Matrix> transforms;

        bool flatNormals;
        bool disableFaceCulling;
        bool flipNormals;
        bool enableNormalMap;

        /// <summary>
        /// May be null; every tessellation step in Draw checks for null, and all but Apply also
        /// require Enabled.
        /// </summary>
        IDirect3D11Tesselator tesselator;

        Spread<Color4> emissiveColor;
        Spread<Color4> diffuseColor;
        Spread<float> metalness;
        Spread<float> roughness;
        Spread<float> reflectionInstensity;
        Spread<float> ambientInstensity;
        Spread<float> aoFactor;
        Spread<Vector2> textureTiling;

        Spread<Texture2dReadView> diffuseTexture;
        Spread<Texture2dReadView> roughnessTexture;
        Spread<Texture2dReadView> metallicTexture;
        Spread<Texture2dReadView> normalMapTexture;
        Spread<Texture2dReadView> emissiveTexture;

        /// <summary>
        /// Throws ArgumentNullException on a null device. The shader collections are requested as
        /// shared, which is why Dispose releases them through the factory instead of disposing
        /// them.
        /// </summary>
        public PbrMetallicSimple(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            materialBuffer = this.graphicsDevice.ResourceFactory.
                CreateDynamicConstantBuffer<cbMaterial>();

            texTilingBuffer = this.graphicsDevice.ResourceFactory.
                CreateDynamicConstantBuffer<Vector2>();


            shaders = graphicsDevice.ShaderCollectionFactory.
                CreateShaderCollection<PbrShadersSelector>(SchaderCollectionStorage.PreferShared);

            vertexFetch = graphicsDevice.ShaderCollectionFactory.
               CreateShaderCollection<GeometryVertexFetchShaders>(SchaderCollectionStorage.PreferShared);

            deferredShaders = graphicsDevice.ShaderCollectionFactory.
                CreateShaderCollection<GBufferWriteShaders>(SchaderCollectionStorage.PreferShared);


            // Draw writes entries 0 to 4 in the order diffuse, metallic, roughness, normal map,
            // emissive, which is not the order the texture fields are declared in.
            var tableBuilder = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(
                slot: 0, count: 5, flags: ResourceBindingStageFlags.Pixel);

            texturesTable = tableBuilder.Build();
        }

        /// <summary>
        /// No argument is validated here; Draw checks only geometry for null and skips all drawing
        /// in that case.
        /// </summary>
        [MetadataAttribute("flt.library.graphics.direct3d11.forward.pbrmetallicsimple", "PbrMetallic", "Direct3D11",
           SubCategory = "RenderLayers", Author = "daldetro",Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(Spread<Geometry> geometry, Spread<Matrix> transforms,
            IDirect3D11Tesselator tesselator,
            bool flatNormals, bool disableFaceCulling, bool flipNormals,
            bool enableNormalMapping,
            Spread<Color4> emissiveColor,
            [DefaultAttribute(new float[] {1f, 1f, 1f, 1f})]
            Spread<Color4> diffuseColor, Spread<float> metalness, Spread<float> roughness,
            Spread<float> reflectionIntensity,
            Spread<float> ambientIntensity, Spread<float> aoFactor,
            [DefaultAttribute(new float[] {1f, 1f})]
            Spread<Vector2> textureTiling,
            Spread<Texture2dReadView> diffuseTexture, Spread<Texture2dReadView> roughnessTexture,
            Spread<Texture2dReadView> metallicTexture, Spread<Texture2dReadView> normalMapTexture,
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
            this.metalness = metalness;
            this.roughness = roughness;
            this.reflectionInstensity = reflectionIntensity;
            this.ambientInstensity = ambientIntensity;
            this.aoFactor = aoFactor;
            this.textureTiling = textureTiling;

            this.diffuseTexture = diffuseTexture;
            this.roughnessTexture = roughnessTexture;
            this.metallicTexture = metallicTexture;
            this.normalMapTexture = normalMapTexture;
            this.emissiveTexture = emissiveTexture;
            // Normal mapping happens only when this flag is set and the slice also has a normal
            // map view.
            this.enableNormalMap = enableNormalMapping;

            return RenderLayerItem.Command("Pbr Metallic Simple", Draw);
        }

        /// <summary>
        /// A null slice becomes IntPtr.Zero. Draw uses that value both to clear the texture flag
        /// and as the pointer bound to the table entry.
        /// </summary>
        IntPtr GetNativeViewPointer(ref Texture2dReadView readView)
        {
            if (readView == null)
            {
                return IntPtr.Zero;
            }
            return readView.View.NativePointer;
        }

        void Draw(RenderLayerContext layerContext)
        {

            // Only these eight spreads decide the loop count. textureTiling, aoFactor and the
            // texture spreads are not counted, yet they are still indexed with the same i.
            int spreadMax = SpreadUtilities.SpreadMax(
                geometry,
                transforms,
                emissiveColor,
                diffuseColor,
                metalness,
                roughness, reflectionInstensity, ambientInstensity);

            var defaultWhite = graphicsDevice.DefaultTextures.WhiteTexture;

            Direct3D11GraphicsContext context = layerContext.GraphicsContext;

            // These bindings are made once per Draw, before the null-geometry check: material
            // constants go to pixel slot 0, tiling to vertex slot 1, and a linear-clamp sampler to
            // pixel slot 0.
            context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0,
                ResourceBindingStageFlags.Pixel);

            context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1,
                ResourceBindingStageFlags.Vertex);

            context.ResourceBindings.AttachSampler(
                graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                0, ResourceBindingStageFlags.Pixel);

            if (geometry != null)
            {
                if (tesselator != null && tesselator.Enabled)
                {
                    tesselator.Setup(layerContext.GraphicsContext);
                }

                // The no-cull rasterizer state is set directly on the underlying DeviceContext;
                // RestoreState after the loop is called under the same flag.
                if (disableFaceCulling)
                {
                    RasterizerState noneCulled = graphicsDevice.RenderStates.Rasterizer.GetState(
                        RasterizerStatePreset.NoCull);

                    ((SharpDX.Direct3D11.DeviceContext)layerContext.GraphicsContext).Rasterizer.State = noneCulled;
                }



                for (int i = 0; i < spreadMax; i++)
                {
                    // Options are rebuilt for every slice because the texture-dependent flags can
                    // change from one slice to the next.
                    GeometryRendererOptions geomOptions = new GeometryRendererOptions();
                    var diffuseView = GetNativeViewPointer(ref diffuseTexture.GetSliceRef(i));
                    var metallicView = GetNativeViewPointer(ref metallicTexture.GetSliceRef(i));
                    var roughnessView = GetNativeViewPointer(ref roughnessTexture.GetSliceRef(i));
                    var emissiveView = GetNativeViewPointer(ref emissiveTexture.GetSliceRef(i));
                    var normalView = GetNativeViewPointer(ref normalMapTexture.GetSliceRef(i));

                    TextureMapOptions texOptions;

                    // Each flag is set only when its view is present. For example, a slice with
                    // only a roughness texture sets RoughnessEnabled alone. A normal view with
                    // enableNormalMap false leaves NormalMapEnabled false.
                    texOptions.DiffuseEnabled = diffuseView != IntPtr.Zero;
                    texOptions.EmissiveEnabled = emissiveView != IntPtr.Zero;
                    texOptions.NormalMapEnabled = normalView != IntPtr.Zero && enableNormalMap;
                    texOptions.RoughnessEnabled = roughnessView != IntPtr.Zero;
                    texOptions.SpecularMetalEnabled = metallicView != IntPtr.Zero;
                    geomOptions.NormalMappingEnabled = normalView != IntPtr.Zero && enableNormalMap;

                    geomOptions.FlipNormals = flipNormals;
                    geomOptions.ShadingModel = ShadingModel.PbrMetallic;
                    geomOptions.FlatNormalsEnabled = flatNormals;
                    geomOptions.ObjectIdEnabled = false;
                    geomOptions.TesselationEnabled = tesselator != null && tesselator.Enabled;
                    // True if any texture flag is set. With only a normal map present and normal
                    // mapping off, every flag is false, so texturing is off for that slice.
                    geomOptions.TexturingEnabled = texOptions.DiffuseEnabled || texOptions.EmissiveEnabled ||
                                                   texOptions.NormalMapEnabled || 
                                                   texOptions.RoughnessEnabled || texOptions.SpecularMetalEnabled;
                    
                    texturesTable.SetShaderResource(0,0,diffuseView);
                    texturesTable.SetShaderResource(0, 1, metallicView);
                    texturesTable.SetShaderResource(0, 2, roughnessView);
                    texturesTable.SetShaderResource(0, 3, normalView);
                    texturesTable.SetShaderResource(0, 4, emissiveView);
                    
                    // Attached after all five entries are written, so the table holds this slice's
                    // textures, including zero pointers for absent ones.
                    context.ResourceBindings.AttachTable(ref texturesTable);

                    var bindContext = vertexFetch.GetBindingContext(geomOptions);

                    PipelineState psoTemplate;

                    // The G-buffer phase takes its pipeline from the deferred shaders; every other
                    // phase, including depth and shadow, uses the forward PBR selector.
                    if (layerContext.RenderPhase == RenderPhaseType.GBuffer)
                    {
                        psoTemplate = deferredShaders.GetPipeline(vertexFetch, geomOptions, texOptions);
                    }
                    else
                    {
                        psoTemplate = shaders.GetPipeline(vertexFetch, geomOptions, texOptions);
                    }

                    // Adds the tessellator's hull and domain shaders to the chosen pipeline, so
                    // any pipeline can be tessellated.
                    if (tesselator != null && tesselator.Enabled)
                    {
                        psoTemplate = psoTemplate.WithTesselation(tesselator.HullShader, tesselator.DomainShader);
                    }

                    context.SetPipelineState(psoTemplate);

                    // Done after SetPipelineState, so the pipeline just set is the one that loses
                    // its pixel shader for depth-only passes.
                    if (layerContext.RenderPhase == RenderPhaseType.DepthPrepass ||
                        layerContext.RenderPhase == RenderPhaseType.ShadowMap)
                    {
                        context.DisablePixelShader();                
                    }

                    // Unlike the other tessellation steps, Apply runs whenever a tessellator is
                    // given, enabled or not, and receives the slice index.
                    if (tesselator != null)
                    {
                        tesselator.Apply(layerContext.GraphicsContext, i);
                    }

                    cbMaterial data = new cbMaterial();

                    // If the geometry cannot be attached with this binding context, the slice
                    // writes no constants and draws nothing.
                    if (context.TryAttachGeometry(geometry[i], bindContext))
                    {
                        if (tesselator != null && tesselator.Enabled)
                        {
                            context.SetPrimitiveTopology(tesselator.Topology);
                        }

                        data.ambientIntensity = ambientInstensity[i];
                        data.ambientOcclusionFactor = aoFactor[i];
                        data.diffuseColor = diffuseColor[i].ToVector3();
                        data.emissiveColor = emissiveColor[i].ToVector3();
                        data.reflectionIntensity = reflectionInstensity[i];
                        data.roughness = roughness[i];
                        // Metalness travels in the X component of specularColor; Y and Z stay zero
                        // because data is freshly constructed.
                        data.specularColor.X = metalness[i];

                        context.WriteConstantBuffer(materialBuffer, ref data);

                        context.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);
                        layerContext.SetWorldMatrix(context, ref transforms.GetSliceRef(i));
                        geometry[i].Draw(context);
                    }
                }

                // Mirrors the Setup call before the loop and runs under the same condition.
                if (tesselator != null && tesselator.Enabled)
                {
                    tesselator.Clean(layerContext.GraphicsContext);
                }

                if (disableFaceCulling)
                {
                    context.RestoreState();
                }


                // Detached only inside the geometry branch, which is the only branch that attaches
                // the table.
                context.ResourceBindings.DetachTable(ref texturesTable);
            }
        }



        /// <summary>
        /// Buffers are disposed through SafeDispose, and the shader collections are returned to the
        /// factory that shared them.
        /// </summary>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref materialBuffer);
            Core.Utilities.SafeDispose(ref texTilingBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetch);
            texturesTable.Dispose();
        }

        /// <summary>
        /// Each Vector3 is followed by a float, so each pair fills 16 bytes, matching HLSL constant
        /// packing; ambientIntensity starts a fourth register.
        /// </summary>
        private struct cbMaterial
        {
            public Vector3 emissiveColor;
            public float roughness;
            public Vector3 diffuseColor;
            public float ambientOcclusionFactor;
            public Vector3 specularColor;
            public float reflectionIntensity;
            public float ambientIntensity;
        }
    }
    
}
