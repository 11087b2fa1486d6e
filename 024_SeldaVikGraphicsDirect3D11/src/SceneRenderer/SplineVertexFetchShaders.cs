/*
 * Holds the compiled shader permutations for spline geometry and builds pipeline states from them.
 * One vertex shader and one hull shader are shared by every pipeline. The domain shader comes from
 * one of three arrays that differ only in SPLINE_FETCH_MODE (unset, 1 or 2), and the geometry
 * shader comes from ExtrudeTube.fx. Each GetPipeline method turns its flags into array indices by
 * giving each bool macro a power-of-two bit, in the order the macros are declared on the field.
 * The selectors therefore range 0 to 31 for domain shaders and 0 to 7 for geometry shaders.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Spline vertex fetch", SchaderCollectionStorage.PreferIsolated)]
    public class SplineVertexFetchShaders : IDisposable
    {
        /// <summary>
        /// Shader responsible for creating the spline control vertices
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        protected VertexShaderResource vs;

        /// <summary>
        /// Hull shader to prepare tesselation (settings)
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", "HS", ShaderByteCodeType.HullShader)]
        protected HullShaderResource hs;

        /// <summary>
        /// Geometry fetching domain shaders
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", "DS", ShaderByteCodeType.DomainShader)]
        [ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("FETCH_RADIUS_1D", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected DomainShaderResource[] ds_grid_fixed;

        /// <summary>
        /// Domain shaders compiled with SPLINE_FETCH_MODE 1; they use the same five bool macros and
        /// the same index layout as ds_grid_fixed.
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", "DS", ShaderByteCodeType.DomainShader)]
        [ShaderMacro("SPLINE_FETCH_MODE", "1")]
        [ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("FETCH_RADIUS_1D", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected DomainShaderResource[] ds_offset;

        /// <summary>
        /// Same as ds_offset, but compiled with SPLINE_FETCH_MODE 2.
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", "DS", ShaderByteCodeType.DomainShader)]
        [ShaderMacro("SPLINE_FETCH_MODE", "2")]
        [ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("FETCH_RADIUS_1D", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected DomainShaderResource[] ds_grid_count;

        /// <summary>
        /// Geometry shaders with three bool macros, indexed 0 to 7 by texturing (4), object id (2)
        /// and color (1).
        /// </summary>
        [ShaderDescriptor("/fx/base/GS/ExtrudeTube.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected GeometryShaderResource[] gs;

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref hs);
            Core.Utilities.SafeDisposeAll(ds_grid_fixed);
            Core.Utilities.SafeDisposeAll(ds_offset);
            Core.Utilities.SafeDisposeAll(ds_grid_count);
            Core.Utilities.SafeDisposeAll(gs);
        }

        /// <summary>
        /// Fixed-grid pipeline: radiusBuffer and fetchRadius come from the caller, the other bits
        /// come from rendererOptions, and the vertex and hull shaders are the shared ones.
        /// </summary>
        public PipelineState GetPipeline_Grid_Fixed(bool radiusBuffer, bool fetchRadius,
            GeometryRendererOptions rendererOptions, PixelShaderResource pixelShader)
        {
            // The bits line up with the macro order: ENABLE_RADIUS 16, ENABLE_TEXCOORD 8,
            // ENABLE_OBJECT_ID 4, FETCH_RADIUS_1D 2, ENABLE_COLOR 1. Example: with the radius
            // buffer and texturing on and the rest off, the index is 16 + 8 = 24.
            var ds_sel = 0;
            if (radiusBuffer) ds_sel += 16;
            if (rendererOptions.TexturingEnabled) ds_sel += 8;
            if (rendererOptions.ObjectIdEnabled) ds_sel += 4;
            if (fetchRadius) ds_sel += 2;
            if (rendererOptions.SourceProvidesColor) ds_sel++;

            // The geometry shader has no radius macros, so only texturing, object id and color
            // count; the example above gives 4.
            var gs_sel = 0;
            if (rendererOptions.TexturingEnabled) gs_sel += 4;
            if (rendererOptions.ObjectIdEnabled) gs_sel += 2;
            if (rendererOptions.SourceProvidesColor) gs_sel++;

            // Only the five bits can be set, so ds_sel stays within 0 to 31 and gs_sel within 0 to
            // 7.
            return new PipelineState(vs, hs, ds_grid_fixed[ds_sel], gs[gs_sel], pixelShader);
        }

        /// <summary>
        /// Same selection as GetPipeline_Grid_Fixed, but the domain shader comes from ds_offset;
        /// any change to the bit layout must be made in all three methods.
        /// </summary>
        public PipelineState GetPipeline_Offset(bool radiusBuffer, bool fetchRadius,
                    GeometryRendererOptions rendererOptions, PixelShaderResource pixelShader)
        {
            var ds_sel = 0;
            if (radiusBuffer) ds_sel += 16;
            if (rendererOptions.TexturingEnabled) ds_sel += 8;
            if (rendererOptions.ObjectIdEnabled) ds_sel += 4;
            if (fetchRadius) ds_sel += 2;
            if (rendererOptions.SourceProvidesColor) ds_sel++;

            var gs_sel = 0;
            if (rendererOptions.TexturingEnabled) gs_sel += 4;
            if (rendererOptions.ObjectIdEnabled) gs_sel += 2;
            if (rendererOptions.SourceProvidesColor) gs_sel++;

            return new PipelineState(vs, hs, ds_offset[ds_sel], gs[gs_sel], pixelShader);
        }

        /// <summary>
        /// Same selection again, with the domain shader taken from ds_grid_count.
        /// </summary>
        public PipelineState GetPipeline_Grid_Count(bool radiusBuffer, bool fetchRadius,
            GeometryRendererOptions rendererOptions, PixelShaderResource pixelShader)
        {
            var ds_sel = 0;
            if (radiusBuffer) ds_sel += 16;
            if (rendererOptions.TexturingEnabled) ds_sel += 8;
            if (rendererOptions.ObjectIdEnabled) ds_sel += 4;
            if (fetchRadius) ds_sel += 2;
            if (rendererOptions.SourceProvidesColor) ds_sel++;

            var gs_sel = 0;
            if (rendererOptions.TexturingEnabled) gs_sel += 4;
            if (rendererOptions.ObjectIdEnabled) gs_sel += 2;
            if (rendererOptions.SourceProvidesColor) gs_sel++;

            return new PipelineState(vs, hs, ds_grid_count[ds_sel], gs[gs_sel], pixelShader);
        }
    }
}
