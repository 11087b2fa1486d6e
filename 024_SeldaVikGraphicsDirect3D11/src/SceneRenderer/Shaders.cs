/*
 * Groups precompiled pixel shader variants into collection classes and turns rendering options
 * into one chosen variant, or into a pipeline state that pairs it with a vertex shader. Each array
 * field is tagged with a shader file, an entry point and macro attributes, and holds one variant
 * per combination of its bool or enum macros. The getters rebuild the array index from option
 * flags. Each bool gets a power-of-two weight, and the first declared macro carries the highest
 * weight. Vertex shaders come either from the caller's vertex fetcher or from a full-screen
 * triangle collection that a constructor obtains from the device's factory and Dispose returns to
 * it.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using Lights = SeldaVik.Core.Graphics.Lights;
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Three unlit pixel shader families, each compiled with ENABLE_COLOR at zero and one, so each
    /// array has two entries: the macro off at index 0 and on at index 1.
    /// </summary>
    [ShaderCollection("Unlit", SchaderCollectionStorage.Default)]
    public class UnlitShaders : IDisposable
    {
        [ShaderDescriptor("/fx/scene/materials/UnlitPS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_notexture;

        [ShaderDescriptor("/fx/scene/materials/UnlitPS_Textured.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_texture;

        [ShaderDescriptor("/fx/scene/materials/UnlitPS_ClipSphere.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_clipsphere;

        /// <summary>
        /// Maps the flag straight to the slot: false reads entry 0 and true reads entry 1. The two
        /// getters below repeat this mapping on their own arrays.
        /// </summary>
        public PixelShaderResource GetShader(bool enableColor)
        {
            int index = 0;
            if (enableColor) index += 1;

            return ps_notexture[index];
        }

        public PixelShaderResource GetShaderTextured(bool enableColor)
        {
            int index = 0;
            if (enableColor) index += 1;

            return ps_texture[index];
        }

        public PixelShaderResource GetShaderClipSphere(bool enableColor)
        {
            int index = 0;
            if (enableColor) index += 1;

            return ps_clipsphere[index];
        }

        /// <summary>
        /// Disposes all three variant arrays, so any shader handed out by the getters should not be
        /// used after this call.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(ps_notexture);
            Utilities.SafeDisposeAll(ps_clipsphere);
            Utilities.SafeDisposeAll(ps_texture);
        }
    }

    /// <summary>
    /// Both arrays come from the same effect file and differ only in entry point; each carries the
    /// single ENABLE_COLOR switch, so each holds two variants.
    /// </summary>
    [ShaderCollection("Simpe shading", SchaderCollectionStorage.Default)]
    public class SimpleShadingShaders : IDisposable
    {
        [ShaderDescriptor("/fx/scene/materials/SimpleShadingPS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_notexture;

        [ShaderDescriptor("/fx/scene/materials/SimpleShadingPS.fx", "PS_Textured", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_texture;

        /// <summary>
        /// The vertex shader is requested from the fetcher with the same options object, so vertex
        /// and pixel stages are chosen from one set of flags.
        /// </summary>
        public PipelineState GetPipeline(IGeometryVertexFetcher vertexFetcher, GeometryRendererOptions options)
        {
            // A depth-only pass gets a pipeline with no pixel shader, and the color and texturing
            // flags are not consulted at all in that case.
            if (options.DepthOnlyRendering)
                return PipelineState.VSPS(vertexFetcher.GetVertexfetcher(options), (PixelShaderResource)null);

            // A source that provides color selects entry 1 of whichever array is used. For
            // example, texturing on with source color gives ps_texture[1], and both off gives
            // ps_notexture[0].
            int colorIndex = 0;
            if (options.SourceProvidesColor) colorIndex++;

            if (options.TexturingEnabled)
                return PipelineState.VSPS(vertexFetcher.GetVertexfetcher(options), ps_texture[colorIndex]);
            else
                return PipelineState.VSPS(vertexFetcher.GetVertexfetcher(options), ps_notexture[colorIndex]);
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(ps_notexture);
            Utilities.SafeDisposeAll(ps_texture);
        }
    }

    /// <summary>
    /// Two variant tables, one per shading workflow, built from the same effect with fixed mode
    /// macros and eight on/off switches. This gives 256 combinations per table.
    /// </summary>
    [ShaderCollection("Pbr - Advanced", SchaderCollectionStorage.Default)]
    public class PbrShadersSelector : IDisposable
    {
        /// <summary>
        /// These mode constants feed the macros of both tables, so changing one value recompiles
        /// both workflows with it. The two count constants are not read by the selection methods.
        /// </summary>
        private const string NormalDistributionMode = "0";
        private const string GeometricShadowingMode = "4";
        private const string FresnelMode = "1";
        private const int fresnelCount = 3;
        private const int fresnelGeomCount = 21;

        protected Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// The order of the eight bool macros fixes the index weights used below, from ENABLE_COLOR
        /// at 128 down to ENABLE_EMISSIVE_TEXTURE at 1. Reordering them here without changing the
        /// getters would select the wrong variants.
        /// </summary>
        [ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "0")]
        [ShaderMacro("NORMALDISTRIBUTION_MODE", NormalDistributionMode)]
        [ShaderMacro("GEOMETRICSHADOWING_MODE", GeometricShadowingMode)]
        [ShaderMacro("FRESNEL_MODE", FresnelMode)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("FLAT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_DIFFUSE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SPECULAR_METAL_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ROUGHNESS_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_EMISSIVE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_specular;

        [ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "1")]
        [ShaderMacro("NORMALDISTRIBUTION_MODE", NormalDistributionMode)]
        [ShaderMacro("GEOMETRICSHADOWING_MODE", GeometricShadowingMode)]
        [ShaderMacro("FRESNEL_MODE", FresnelMode)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("FLAT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_DIFFUSE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SPECULAR_METAL_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ROUGHNESS_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_EMISSIVE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_metallic;

        /// <summary>
        /// Only PbrSpecular selects the specular table; any other shading model uses the metallic
        /// one.
        /// </summary>
        public PixelShaderResource GetPixelShader(GeometryRendererOptions rendererOptions, TextureMapOptions mapOptions)
        {
            PixelShaderResource[] shaders;
            if (rendererOptions.ShadingModel == Lights.ShadingModel.PbrSpecular)
                shaders = ps_specular;
            else
                shaders = ps_metallic;

            // Builds an eight-bit index whose weights mirror the macro order on the fields. For
            // example, a color source with diffuse and normal maps gives 128 + 16 + 2 = 146, while
            // all flags off gives 0.
            int shaderIndex = 0;
            if (rendererOptions.SourceProvidesColor) shaderIndex += 128;
            if (rendererOptions.FlatNormalsEnabled) shaderIndex += 64;
            if (rendererOptions.FlipNormals) shaderIndex += 32;

            if (mapOptions.DiffuseEnabled) shaderIndex += 16;
            if (mapOptions.SpecularMetalEnabled) shaderIndex += 8;
            if (mapOptions.RoughnessEnabled) shaderIndex += 4;
            if (mapOptions.NormalMapEnabled) shaderIndex += 2;
            if (mapOptions.EmissiveEnabled) shaderIndex += 1;

            return shaders[shaderIndex];
        }

        /// <summary>
        /// Repeats the table choice and index arithmetic of GetPixelShader, so the two must change
        /// together. The vertex shader depends only on the renderer options; the map options affect
        /// only the pixel stage.
        /// </summary>
        public PipelineState GetPipeline(IGeometryVertexFetcher vertexFetcher, GeometryRendererOptions rendererOptions, TextureMapOptions mapOptions)
        {
            VertexShaderResource vertexShader = vertexFetcher.GetVertexfetcher(rendererOptions);

            PixelShaderResource[] shaders;
            if (rendererOptions.ShadingModel == Lights.ShadingModel.PbrSpecular)
                shaders = ps_specular;
            else
                shaders = ps_metallic;

            int shaderIndex = 0;
            if (rendererOptions.SourceProvidesColor) shaderIndex += 128;
            if (rendererOptions.FlatNormalsEnabled) shaderIndex += 64;
            if (rendererOptions.FlipNormals) shaderIndex += 32;

            if (mapOptions.DiffuseEnabled) shaderIndex += 16;
            if (mapOptions.SpecularMetalEnabled) shaderIndex += 8;
            if (mapOptions.RoughnessEnabled) shaderIndex += 4;
            if (mapOptions.NormalMapEnabled) shaderIndex += 2;
            if (mapOptions.EmissiveEnabled) shaderIndex += 1;

            return PipelineState.VSPS(vertexShader, shaders[shaderIndex]);
        }

        /// <summary>
        /// Both variant tables are disposed; the device field is not touched here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(ps_metallic);
            Utilities.SafeDisposeAll(ps_specular);
        }
    }

    /// <summary>
    /// Holds a single pixel shader with no macro variants, so there is nothing to index.
    /// </summary>
    [ShaderCollection("Matcap", SchaderCollectionStorage.Default)]
    public class MatcapShaders : IDisposable
    {
        protected Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor("/fx/scene/materials/MatCapPS.fx", "PS", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps;

        /// <summary>
        /// Returns the field as it stands, including after Dispose has run.
        /// </summary>
        public PixelShaderResource GetShader() => ps;

        public void Dispose()
        {
            // The field is passed by reference, so the helper may clear it as well as dispose it.
            Utilities.SafeDispose(ref ps);
        }
    }

    /// <summary>
    /// Uses the same eight-switch layout and index weights as the advanced PBR selector, but is
    /// compiled with RENDER_PATH set to 2 and without the distribution, shadowing and Fresnel mode
    /// macros.
    /// </summary>
    [ShaderCollection("Pbr gbuffers", SchaderCollectionStorage.Default)]
    public class GBufferWriteShaders : IDisposable
    {
        /// <summary>
        /// The macro order matches the advanced selector's fields, so the same 128-to-1 weights
        /// apply. Keep both lists in step if either changes.
        /// </summary>
        [ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "0")]
        [ShaderMacro("RENDER_PATH", "2")]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("FLAT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_DIFFUSE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SPECULAR_METAL_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ROUGHNESS_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_EMISSIVE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_specular;

        [ShaderDescriptor("/fx/scene/materials/Textured_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "1")]
        [ShaderMacro("RENDER_PATH", "2")]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("FLAT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_DIFFUSE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_SPECULAR_METAL_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_ROUGHNESS_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_NORMAL_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("ENABLE_EMISSIVE_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_metallic;

        /// <summary>
        /// Makes the same table choice: PbrSpecular reads ps_specular and anything else reads
        /// ps_metallic. For example, flat normals with roughness and emissive maps give 64 + 4 + 1
        /// = 69.
        /// </summary>
        public PixelShaderResource GetPixelShader(GeometryRendererOptions rendererOptions, TextureMapOptions mapOptions)
        {
            PixelShaderResource[] shaders;
            if (rendererOptions.ShadingModel == Lights.ShadingModel.PbrSpecular)
                shaders = ps_specular;
            else
                shaders = ps_metallic;

            int shaderIndex = 0;
            if (rendererOptions.SourceProvidesColor) shaderIndex += 128;
            if (rendererOptions.FlatNormalsEnabled) shaderIndex += 64;
            if (rendererOptions.FlipNormals) shaderIndex += 32;

            if (mapOptions.DiffuseEnabled) shaderIndex += 16;
            if (mapOptions.SpecularMetalEnabled) shaderIndex += 8;
            if (mapOptions.RoughnessEnabled) shaderIndex += 4;
            if (mapOptions.NormalMapEnabled) shaderIndex += 2;
            if (mapOptions.EmissiveEnabled) shaderIndex += 1;

            return shaders[shaderIndex];
        }

        /// <summary>
        /// Mirrors GetPixelShader, with the fetcher's vertex shader for the renderer options added.
        /// Index changes must be made in both methods.
        /// </summary>
        public PipelineState GetPipeline(IGeometryVertexFetcher vertexFetcher, GeometryRendererOptions rendererOptions, TextureMapOptions mapOptions)
        {
            VertexShaderResource vertexShader = vertexFetcher.GetVertexfetcher(rendererOptions);

            PixelShaderResource[] shaders;
            if (rendererOptions.ShadingModel == Lights.ShadingModel.PbrSpecular)
                shaders = ps_specular;
            else
                shaders = ps_metallic;

            int shaderIndex = 0;
            if (rendererOptions.SourceProvidesColor) shaderIndex += 128;
            if (rendererOptions.FlatNormalsEnabled) shaderIndex += 64;
            if (rendererOptions.FlipNormals) shaderIndex += 32;

            if (mapOptions.DiffuseEnabled) shaderIndex += 16;
            if (mapOptions.SpecularMetalEnabled) shaderIndex += 8;
            if (mapOptions.RoughnessEnabled) shaderIndex += 4;
            if (mapOptions.NormalMapEnabled) shaderIndex += 2;
            if (mapOptions.EmissiveEnabled) shaderIndex += 1;

            return PipelineState.VSPS(vertexShader, shaders[shaderIndex]);
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(ps_metallic);
            Utilities.SafeDisposeAll(ps_specular);
        }
    }

    /// <summary>
    /// Four two-switch tables, split by workflow macro and RENDER_PATH value, plus one depth shader
    /// from a separate entry point. The collection itself is stored PreferIsolated, while the
    /// triangle collection it borrows is requested PreferShared.
    /// </summary>
    [ShaderCollection("Pbr depth map", SchaderCollectionStorage.PreferIsolated)]
    public class DepthMapShaders : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Created in the constructor and handed back to the factory in Dispose instead of being
        /// disposed directly.
        /// </summary>
        private FullScreenTriangleShaders triShaders;

        /// <summary>
        /// ENABLE_DIFFUSE_MAP is declared before INVERT_NORMAL, so it carries weight 2 and the
        /// normal flip carries weight 1, which gives four entries per array.
        /// </summary>
        [ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "0")]
        [ShaderMacro("RENDER_PATH", "2")]
        [ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_specular_deffered;

        [ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "1")]
        [ShaderMacro("RENDER_PATH", "2")]
        [ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_metallic_deffered;

        [ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "0")]
        [ShaderMacro("RENDER_PATH", "1")]
        [ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_specular_forward;

        [ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("SHADING_WORKFLOW", "1")]
        [ShaderMacro("RENDER_PATH", "1")]
        [ShaderBoolMacro("ENABLE_DIFFUSE_MAP", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("INVERT_NORMAL", ShaderBoolMacro.Mode.ZeroOne)]
        protected PixelShaderResource[] ps_metallic_forward;

        /// <summary>
        /// The only shader here without variants; GetDepthPixelShader returns it directly.
        /// </summary>
        [ShaderDescriptor("/fx/scene/materials/DepthMap_Pbr_PS.fx", "PS_Depth", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_depth;

        /// <summary>
        /// The device is kept so that Dispose can reach the same factory that produced the shared
        /// triangle collection.
        /// </summary>
        public DepthMapShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
        }

        public PixelShaderResource GetDepthPixelShader() => ps_depth;

        /// <summary>
        /// Only PbrMetallic picks the metallic tables; every other model falls to the specular
        /// ones. When is_gbuffer is true, the RENDER_PATH 2 array is used; otherwise the
        /// RENDER_PATH 1 array is used.
        /// </summary>
        public PixelShaderResource GetPixelShader(Lights.ShadingModel shadingModel, bool is_gbuffer, bool flip_normals, bool diffuse_map)
        {
            VertexShaderResource vertexShader = triShaders.VS_FullScreenTriangle_Position_UV;
            PixelShaderResource[] shaders;
            if (shadingModel == Lights.ShadingModel.PbrMetallic)
            {
                if (is_gbuffer)
                    shaders = ps_metallic_deffered;
                else
                    shaders = ps_metallic_forward;
            }
            else
            {
                if (is_gbuffer)
                    shaders = ps_specular_deffered;
                else
                    shaders = ps_specular_forward;
            }

            // For example, a diffuse map with normals not flipped gives 2, and both flags set give
            // 3.
            int shader_variant = 0;
            if (diffuse_map) shader_variant += 2;
            if (flip_normals) shader_variant += 1;

            return shaders[shader_variant];
        }

        /// <summary>
        /// Uses the same table and variant selection as GetPixelShader, paired with the position/UV
        /// full-screen triangle vertex shader from the shared collection.
        /// </summary>
        public PipelineState GetPipeline(Lights.ShadingModel shadingModel, bool is_gbuffer, bool flip_normals, bool diffuse_map)
        {
            VertexShaderResource vertexShader = triShaders.VS_FullScreenTriangle_Position_UV;
            PixelShaderResource[] shaders;
            if (shadingModel == Lights.ShadingModel.PbrMetallic)
            {
                if (is_gbuffer)
                    shaders = ps_metallic_deffered;
                else
                    shaders = ps_metallic_forward;
            }
            else
            {
                if (is_gbuffer)
                    shaders = ps_specular_deffered;
                else
                    shaders = ps_specular_forward;
            }

            int shader_variant = 0;
            if (diffuse_map) shader_variant += 2;
            if (flip_normals) shader_variant += 1;

            return PipelineState.VSPS(vertexShader, shaders[shader_variant]);
        }

        /// <summary>
        /// The triangle collection goes back through the factory because it was obtained there with
        /// PreferShared. The four variant arrays are disposed here.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(ps_metallic_deffered);
            Utilities.SafeDisposeAll(ps_metallic_forward);
            Utilities.SafeDisposeAll(ps_specular_deffered);
            Utilities.SafeDisposeAll(ps_specular_forward);
        }
    }

    /// <summary>
    /// Directional-light volumetric pixel shaders with one variant per StepCount value, compiled
    /// with and without the ENABLE_DENSITY_VOLUME macro.
    /// </summary>
    [ShaderCollection("Deffered : directional lights volumetrics", SchaderCollectionStorage.Default)]
    public class DefferedLightsShadersRayDepth : IDisposable
    {
        /// <summary>
        /// The enum values are the step counts given to the NB_STEPS macro. Directional maps them,
        /// in declaration order, to array positions 0 through 5.
        /// </summary>
        public enum StepCount
        {
            _16 = 16,
            _32 = 32,
            _64 = 64,
            _96 = 96,
            _128 = 128,
            _256 = 256,
        }

        /// <summary>
        /// A shared prefix, so both descriptors point at the same effect under this folder.
        /// </summary>
        private const string baseEffectPath = "/fx/scene/postprocessing/lights/";

        private Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor(baseEffectPath + "DirectionaLight_Volumetric_RayDepth.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
        protected PixelShaderResource[] ps_directional;

        [ShaderDescriptor(baseEffectPath + "DirectionaLight_Volumetric_RayDepth.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("ENABLE_DENSITY_VOLUME", "1")]
        [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
        protected PixelShaderResource[] ps_directional_densityvolume;

        /// <summary>
        /// Obtains the full-screen triangle collection that every pipeline from this class uses as
        /// its vertex stage.
        /// </summary>
        public DefferedLightsShadersRayDepth(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
        }

        public PipelineState Directional(bool enableDensityVolume, StepCount stepCount)
        {
            // The index starts at 0, so a StepCount outside the six named values, such as one cast
            // from an arbitrary int, falls back to the 16-step variant. For example, _96 maps to 3
            // and _256 maps to 5.
            int index = 0;
            switch (stepCount)
            {
                case StepCount._16: index = 0; break;
                case StepCount._32: index = 1; break;
                case StepCount._64: index = 2; break;
                case StepCount._96: index = 3; break;
                case StepCount._128: index = 4; break;
                case StepCount._256: index = 5; break;
            }

            // The flag only chooses the array; the same step index applies to both.
            if (enableDensityVolume)
                return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_directional_densityvolume[index]);
            else
                return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_directional[index]);
        }

        /// <summary>
        /// The shared collection is released through the factory before the two variant arrays are
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(ps_directional);
            Utilities.SafeDisposeAll(ps_directional_densityvolume);
        }
        /// <summary>
        /// Declared at the end of the class but assigned in the constructor; Directional and
        /// Dispose both depend on it being set.
        /// </summary>
        FullScreenTriangleShaders triShaders;
    }

}
