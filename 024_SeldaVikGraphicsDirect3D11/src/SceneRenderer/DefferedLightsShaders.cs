/*
 * Supplies the pipelines for the deferred lighting pass. Each public method picks a shader variant
 * for one light type and feature combination and pairs it with a vertex stage. Most use the
 * full-screen triangle vertex shader from a FullScreenTriangleShaders collection obtained with
 * PreferShared. The class never assigns the shader fields itself; they carry attributes naming the
 * effect file, entry point and macros. Fields with enum-range macros are arrays indexed by the
 * enum's integer value, and those with two ranges are indexed as filter * 4 + mode. Dispose
 * returns the shared collection to the factory and disposes every single shader and variant array.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// 延迟渲染场景灯光着色器
    /// </summary>
    [ShaderCollection("Particles : deffered lights", SchaderCollectionStorage.PreferShared)]
    public class DefferedLightsShaders : IDisposable
    {
        /// <summary>
        /// Prefix for every effect path below; it has to be const because attribute arguments must
        /// be compile-time constants.
        /// </summary>
        private const string baseEffectPath = "/fx/scene/postprocessing/lights/";

        /// <summary>
        /// Kept so that Dispose can hand triShaders back to the device's shader collection factory.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Provides VS_FullScreenTriangle_Position_UV, the vertex stage for every pipeline here
        /// except PointQuad and PointTiled.
        /// </summary>
        private FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Directional Light ... Directional Light - Simple
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "DirectionalLightPbr_Simple.fx", "PS", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_directional;

        /// <summary>
        /// Directional Light ... Directional Light - LightMap
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "DirectionalLightPbr_LightMap.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("LIGHTMAP_ENABLED", "1")]
        [ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
        protected PixelShaderResource[] ps_directional_lightmap;

        /// <summary>
        /// Point Light ... PointLight - Simple
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "PointLightPbr_Simple.fx", "PS", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_point_simple;

        /// <summary>
        /// Point Light ... PointLight - LightMap
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "PointLightPbr_LightMap.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("LIGHTMAP_ENABLED", "1")]
        [ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
        protected PixelShaderResource[] ps_point_lightMap;

        /// <summary>
        /// Point Light ... PointLight - Tile Culling
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "TiledLightPbr.fx", "CS", ShaderByteCodeType.ComputeShader)]
        protected ComputeShaderResource cs_point_tile;

        /// <summary>
        /// Point Light ... PointLight - Quad - Vertex Shader
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "PointLightPbr_Quad.fx", "VS", ShaderByteCodeType.VertexShader)]
        protected VertexShaderResource vs_point_quad;

        /// <summary>
        /// Point Light ... PointLight - Quad - Geometry Shader
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "PointLightPbr_Quad.fx", "GS", ShaderByteCodeType.GeometryShader)]
        protected GeometryShaderResource gs_point_quad;

        /// <summary>
        /// Point Light ... PointLight - Quad - Pixel Shader
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "PointLightPbr_Quad.fx", "PS", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_point_quad;

        /// <summary>
        /// SpotLight ... SpotLight - Simple
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "SpotLightPbr_Simple.fx", "PS", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_spot_simple;

        /// <summary>
        /// SpotLight ... SpotLight - LightMap
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "SpotLightPbr_LightMap.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("LIGHTMAP_ENABLED", "1")]
        [ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
        protected PixelShaderResource[] ps_spot_lightmap;

        /// <summary>
        /// SpotLight ... SpotLight - LightMap - Shadow
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "SpotLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("LIGHTMAP_ENABLED", "1")]
        [ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter))]
        [ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
        protected PixelShaderResource[] ps_spot_shadow_lightmap;

        /// <summary>
        /// Directional Light ... Directional Light - Shadow
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "DirectionaLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter))]
        protected PixelShaderResource[] ps_directional_shadow;

        /// <summary>
        /// Directional Light ... Directional Light - Shadow - LightMap
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "DirectionaLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("LIGHTMAP_ENABLED", "1")]
        [ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter))]
        [ShaderEnumMacroRange("LIGHTMAP_MODE", typeof(LightMapMode))]
        protected PixelShaderResource[] ps_directional_shadow_lightmap;

        /// <summary>
        /// SpotLight ... SpotLight - Shadow
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "SpotLightPbr_Shadow.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("SHADOW_FILTER", typeof(ShadowFilter))]
        protected PixelShaderResource[] ps_spot_shadow;

        /// <summary>
        /// Environment
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "Environment.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_IRRADIANCE", ShaderBoolMacro.Mode.Define)]
        protected PixelShaderResource[] ps_environment;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DefferedLightsShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            // Requested with PreferShared storage, so other owners may hold the same collection;
            // that is why Dispose releases it through the factory instead of disposing it.
            this.triShaders = graphicsDevice.ShaderCollectionFactory
                .CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
        }

        /// <summary>
        /// 平行光,立即
        /// </summary>
        public PipelineState SimpleDirectional()
        {
            // Each call returns whatever PipelineState.VSPS builds from the full-screen vertex
            // shader and the basic directional pixel shader; nothing is cached on this object
            // between calls.
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_directional);
        }

        /// <summary>
        /// 点光源,立即
        /// </summary>
        public PipelineState SimplePoint()
        {
            // Same full-screen pairing as SimpleDirectional, using the point-light pixel shader
            // without a light map.
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_point_simple);
        }

        /// <summary>
        /// 点光源,四边形渲染
        /// </summary>
        public PipelineState PointQuad()
        {
            // The only pipeline with a geometry stage; all three stages come from
            // PointLightPbr_Quad.fx, and the full-screen triangle is not used.
            return PipelineState.VS_GS_PS(this.vs_point_quad, this.gs_point_quad, this.ps_point_quad);
        }

        /// <summary>
        /// 点光源,分块渲染
        /// </summary>
        public ComputeShaderResource PointTiled()
        {
            // Returns the compute shader itself rather than a PipelineState, so binding and
            // dispatching it is left to the caller.
            return this.cs_point_tile;
        }

        /// <summary>
        /// 聚光灯,立即渲染
        /// </summary>
        public PipelineState SimpleSpot()
        {
            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_spot_simple);
        }

        /// <summary>
        /// 聚光灯,光照贴图
        /// </summary> 
        public PipelineState SpotLightMap(LightMapMode mode)
        {
            // The enum's integer value is the array index; a value beyond the array's length
            // throws IndexOutOfRangeException at the lookup below.
            var type = (int)mode;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_spot_lightmap[type]);
        }

        /// <summary>
        /// 平行光,阴影渲染
        /// </summary>
        public PipelineState DirectionalShadow(ShadowFilter filter)
        {
            // Indexed by the ShadowFilter value alone, e.g. a filter whose integer value is 2
            // selects ps_directional_shadow[2].
            var type = (int)filter;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_directional_shadow[type]);
        }


        /// <summary>
        /// 平行光,光照贴图
        /// </summary> 
        public PipelineState DirectionalLightMap(LightMapMode mode)
        {
            // Single-range array, so the LightMapMode value is used directly as the index.
            var type = (int)mode;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_directional_lightmap[type]);
        }

        /// <summary>
        /// 点光源,光照贴图
        /// </summary>
        public PipelineState PointLightMap(LightMapMode mode)
        {
            // Same direct LightMapMode indexing as the spot and directional light-map variants.
            var type = (int)mode;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_point_lightMap[type]);
        }

        /// <summary>
        /// 平行,阴影,光照贴图
        /// </summary>
        public PipelineState DirectionalLightMap_Shadow(LightMapMode mode, ShadowFilter filter)
        {
            // This array carries two enum ranges and is read filter-major: each shadow filter owns
            // a block of 4 consecutive light-map modes.
            var type = (int)mode;

            var shadow = (int)filter;

            // Example: a filter value of 1 and a mode value of 2 give 1 * 4 + 2 = 6. The fixed
            // stride of 4 must equal the number of LightMapMode variants in each filter block.
            // Otherwise the index lands on the wrong variant or runs past the end.
            shadow *= 4;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV,
                this.ps_directional_shadow_lightmap[shadow + type]);
        }

        /// <summary>
        /// 聚光灯,阴影,光照贴图
        /// </summary>
        public PipelineState SpotLightMap_Shadow(LightMapMode mode, ShadowFilter filter)
        {
            // Same filter * 4 + mode layout as DirectionalLightMap_Shadow, applied to
            // ps_spot_shadow_lightmap.
            var type = (int)mode;

            var shadow = (int)filter;

            shadow *= 4;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV,
                this.ps_spot_shadow_lightmap[shadow + type]);
        }

        /// <summary>
        /// 聚光灯,阴影渲染
        /// </summary>
        public PipelineState SpotShadow(ShadowFilter filter)
        {
            // Indexed by the ShadowFilter value only; this array has no light-map range.
            var type = (int)filter;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV,
                this.ps_spot_shadow[type]);
        }

        /// <summary>
        /// 环境贴图
        /// </summary>
        public PipelineState Environment(bool irradiance)
        {
            // false selects index 0 and true selects index 1; the code treats index 1 as the
            // variant built with ENABLE_IRRADIANCE defined.
            var type = irradiance ? 1 : 0;

            return PipelineState.VSPS(this.triShaders.VS_FullScreenTriangle_Position_UV, this.ps_environment[type]);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Released rather than disposed, because the collection came from the factory with
            // PreferShared storage.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.triShaders);

            // Single shader fields go through SafeDispose by reference, and variant arrays go
            // through SafeDisposeAll.
            Utilities.SafeDispose(ref this.ps_directional);
            Utilities.SafeDisposeAll(this.ps_directional_lightmap);
            Utilities.SafeDisposeAll(this.ps_directional_shadow);
            Utilities.SafeDisposeAll(this.ps_directional_shadow_lightmap);

            Utilities.SafeDispose(ref this.ps_point_simple);
            Utilities.SafeDisposeAll(this.ps_point_lightMap);
            // The tiled compute shader and the three quad stages are owned by this object too, so
            // they are disposed here with the other point-light shaders.
            Utilities.SafeDispose(ref this.cs_point_tile);
            Utilities.SafeDispose(ref this.vs_point_quad);
            Utilities.SafeDispose(ref this.gs_point_quad);
            Utilities.SafeDispose(ref this.ps_point_quad);

            Utilities.SafeDispose(ref this.ps_spot_simple);
            Utilities.SafeDisposeAll(this.ps_spot_lightmap);
            Utilities.SafeDisposeAll(this.ps_spot_shadow_lightmap);
            Utilities.SafeDisposeAll(this.ps_spot_shadow);

            Utilities.SafeDisposeAll(this.ps_environment);
        }
    }
}
