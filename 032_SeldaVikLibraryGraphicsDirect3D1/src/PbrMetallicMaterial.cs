/*
 * Implements a metallic-roughness physically based pixel material for Direct3D 11. Self copies the
 * first element of each scalar and colour spread into a pixel-stage constant buffer and keeps the
 * texture and sampler spreads. GetMaterialOptions turns the set of textures present into renderer
 * and map options and states what it needs from a vertex source. GetPixelShader then drops
 * features the vertex source can't supply and picks a forward shader, a G-buffer shader or none,
 * by phase. Prepare binds the buffer, textures and sampler, and Clean unbinds the textures.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Library.Maths;
using SeldaVik.Runtime.Attributes;

using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;

using D3D = SharpDX.Direct3D11;
using SeldaVik.Core.IO;

namespace SeldaVik.Library.Graphics.Direct3D11 {

    /// <summary>
    /// One instance is reused across frames. The option fields are rebuilt by each
    /// GetMaterialOptions call and then adjusted by GetPixelShader, so those two calls must run in
    /// that order.
    /// </summary>
    [ServiceImporter]
    public class PbrMetallicMaterial : IDirect3D11PixelMaterial {
        #region CB STRUCTS
        /// <summary>
        /// Sequential layout keeps the field order matching the shader's constant buffer; each
        /// Vector3 shares a 16-byte register with the float after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct cbMaterial {
            public Vector3 emissiveColor;
            public float roughness;
            public Vector3 diffuseColor;
            public float ambientOcclusionFactor;
            /// <summary>
            /// Carries metalness in its x component; Self sets y and z to 0.
            /// </summary>
            public Vector3 specularColor;
            public float reflectionIntensity;
            public float ambientIntensity;
        }
        #endregion

        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Constant buffer holding a CPU copy of cbMaterial, created for slot 0 of the pixel stage.
        /// </summary>
        private DynamicConstantBufferWithData<cbMaterial> materialBuffer;

        private bool flipNormals;
        private bool flatNormals;

        /// <summary>
        /// Spreads from Self, of which only element 0 is ever read; a null element means that map
        /// is absent.
        /// </summary>
        private Spread<Texture2dReadView> diffuseTexture;
        private Spread<Texture2dReadView> roughnessTexture;
        private Spread<Texture2dReadView> metallicTexture;
        private Spread<Texture2dReadView> normalMapTexture;
        private Spread<Texture2dReadView> emissiveTexture;
        /// <summary>
        /// Element 0 selects the sampler; when it is null, Prepare falls back to a linear wrap
        /// sampler.
        /// </summary>
        private Spread<D3D.SamplerState> textureSampler;

        private PbrShadersSelector shaders;
        private GBufferWriteShaders deferredShaders;
        /// <summary>
        /// Mutable option structs shared by GetMaterialOptions, GetPixelShader and the shader
        /// selectors.
        /// </summary>
        private GeometryRendererOptions rendererOptions;
        private TextureMapOptions mapOptions;

        /// <summary>
        /// Creates the constant buffer and both shader collections; throws ArgumentNullException
        /// for a null device.
        /// </summary>
        public PbrMetallicMaterial(Direct3D11GraphicsDevice graphicsDevice) {
            if(graphicsDevice == null) {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<cbMaterial>(0, ResourceBindingStageFlags.Pixel);
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PbrShadersSelector>();

            deferredShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GBufferWriteShaders>();
        }

        #region IDirect3D11PixelMaterial
        /// <summary>
        /// Ignores renderPhase. Any non-null texture turns texturing on, and a normal map also
        /// requests tangent space. For example, with only a roughness map, TexturingEnabled is
        /// true, NormalMappingEnabled is false, TangentSpace is Disabled and TextureCoordinates is
        /// Optional.
        /// </summary>
        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase) {
            // Only the first spread element is used.
            int frameIndex = 0;

            rendererOptions.DepthOnlyRendering = false;
            rendererOptions.NormalMappingEnabled = normalMapTexture[frameIndex] != null;
            rendererOptions.FlipNormals = flipNormals;
            rendererOptions.TesselationEnabled = false;
            rendererOptions.ShadingModel = ShadingModel.PbrMetallic;
            rendererOptions.FlatNormalsEnabled = flatNormals;

            mapOptions.DiffuseEnabled = diffuseTexture[frameIndex] != null;
            mapOptions.EmissiveEnabled = emissiveTexture[frameIndex] != null;
            mapOptions.NormalMapEnabled = normalMapTexture[frameIndex] != null;
            mapOptions.RoughnessEnabled = roughnessTexture[frameIndex] != null;
            mapOptions.SpecularMetalEnabled = metallicTexture[frameIndex] != null;

            rendererOptions.TexturingEnabled = mapOptions.DiffuseEnabled || mapOptions.EmissiveEnabled || mapOptions.NormalMapEnabled || mapOptions.RoughnessEnabled || mapOptions.SpecularMetalEnabled;

            return new PixelMaterialOptions() {
                FlatNormalsEnabled = flatNormals,
                PerformsClipping = false,
                ShadingModel = ShadingModel.PbrMetallic,
                NormalVector = FeatureRequirement.Required,
                WorldPosition = FeatureRequirement.Required,
                TangentSpace = rendererOptions.NormalMappingEnabled ? FeatureRequirement.Optional : FeatureRequirement.Disabled,
                TextureCoordinates = rendererOptions.TexturingEnabled ? FeatureRequirement.Optional : FeatureRequirement.Disabled,
                VertexColor = FeatureRequirement.Optional,
                WritesCustomDepth = false,
            };
        }

        /// <summary>
        /// Called after the vertex source has been matched. The downgrades below persist until the
        /// next GetMaterialOptions call resets rendererOptions, and mapOptions is left unchanged.
        /// </summary>
        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase) {

            #region Feasibility Check
            // A normal map can't be applied without tangents from the vertex source.
            if(rendererOptions.NormalMappingEnabled && !vertexSourceResult.TangentSpace) {
                rendererOptions.NormalMappingEnabled = false;
            }
            // Without texture coordinates no map can be sampled, so normal mapping is switched off
            // together with texturing.
            if(rendererOptions.TexturingEnabled && !vertexSourceResult.TextureCoordinates) {
                rendererOptions.NormalMappingEnabled = false;
                rendererOptions.TexturingEnabled = false;
            }
            #endregion
            rendererOptions.SourceProvidesColor = vertexSourceResult.VertexColor;
            // G-buffer writes use the deferred collection; other depth-only phases get null,
            // meaning no pixel shader.
            if(renderPhase == RenderPhaseType.GBuffer) {
                return deferredShaders.GetPixelShader(rendererOptions, mapOptions);
            }
            else if(renderPhase.IsDepthOnly()) {
                return null ;
            }
            return shaders.GetPixelShader(rendererOptions, mapOptions);
        }


        /// <summary>
        /// Binds the material buffer, the five texture views to pixel slots 0 to 4 in a fixed
        /// order, and one sampler to slot 0. Null texture elements are passed through unchanged.
        /// </summary>
        public void Prepare(RenderLayerContext layerContext) {
            int frameIndex = 0;
            Texture2dReadView defaultTexture = graphicsDevice.DefaultTextures.WhiteTexture;
            var ctx = layerContext.GraphicsContext;
            materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);

            ctx.ResourceBindings.AttachTextureReadView(diffuseTexture[frameIndex], 0, ResourceBindingStageFlags.Pixel);
            ctx.ResourceBindings.AttachTextureReadView(metallicTexture[frameIndex], 1, ResourceBindingStageFlags.Pixel);
            ctx.ResourceBindings.AttachTextureReadView(roughnessTexture[frameIndex], 2, ResourceBindingStageFlags.Pixel);
            ctx.ResourceBindings.AttachTextureReadView(normalMapTexture[frameIndex], 3, ResourceBindingStageFlags.Pixel);
            ctx.ResourceBindings.AttachTextureReadView(emissiveTexture[frameIndex], 4, ResourceBindingStageFlags.Pixel);
            // With no sampler supplied, a preset linear wrap state is used.
            if(textureSampler[frameIndex] == null) {
                ctx.ResourceBindings.AttachSampler(
                    graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap),
                    0,
                    ResourceBindingStageFlags.Pixel);
            }
            else {
                ctx.ResourceBindings.AttachSampler(textureSampler[frameIndex], 0, ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// Unbinds pixel-stage read views from slot 0, with arguments 0 and 5 matching the five
        /// textures Prepare binds; the sampler and constant buffer are not touched here.
        /// </summary>
        public void Clean(RenderLayerContext layerContext) {
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
        }
        #endregion

        /// <summary>
        /// Graph entry point that reads index 0 of each value spread into cbMaterial, uploads it
        /// through SetData, keeps the texture and sampler spreads for later calls and returns this
        /// same instance. ToVector3 drops the alpha of each colour.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.pixelmaterials.pbrmetallic",
            "PbrMetallic",
            "Direct3D11",
            SubCategory = "PixelMaterials",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public IDirect3D11PixelMaterial Self(
                bool flatNormals,
                bool flipNormals,
                Spread<Color4> emissiveColor,
                [Default(new float[] { 1.0f, 1.0f, 1.0f, 1.0f })] Spread<Color4> diffuseColor,
                Spread<float> metalness,
                Spread<float> roughness,
                Spread<float> reflectionIntensity,
                Spread<float> ambientIntensity,
                Spread<float> aoFactor,
                Spread<Texture2dReadView> diffuseTexture,
                Spread<Texture2dReadView> roughnessTexture,
                Spread<Texture2dReadView> metallicTexture,
                Spread<Texture2dReadView> normalMapTexture,
                Spread<Texture2dReadView> emissiveTexture,
                Spread<D3D.SamplerState> textureSampler) {
            
            this.flatNormals = flatNormals;
            this.flipNormals = flipNormals;
            cbMaterial materialData;
            materialData = new cbMaterial() {
                ambientIntensity = ambientIntensity[0],
                ambientOcclusionFactor = aoFactor[0],
                diffuseColor = diffuseColor[0].ToVector3(),
                emissiveColor = emissiveColor[0].ToVector3(),
                reflectionIntensity = reflectionIntensity[0],
                roughness = roughness[0],
                specularColor = new Vector3(metalness[0], 0, 0),
            };
            materialBuffer.SetData(ref materialData);

            this.diffuseTexture = diffuseTexture;
            this.roughnessTexture = roughnessTexture;
            this.metallicTexture = metallicTexture;
            this.normalMapTexture = normalMapTexture;
            this.emissiveTexture = emissiveTexture;
            this.textureSampler = textureSampler;

            return this;
        }

        #region IDisposable Support
        /// <summary>
        /// Disposes the constant buffer once and sets it to null, then releases both shader
        /// collections; the texture and sampler spreads belong to the caller.
        /// </summary>
        public void Dispose() {
            if(materialBuffer != null) {
                materialBuffer.Dispose();
                materialBuffer = null;
            }
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
        }

        #endregion
    }
}
