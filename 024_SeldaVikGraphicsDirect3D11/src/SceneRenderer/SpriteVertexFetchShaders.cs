/*
 * Holds the vertex and geometry shader permutations for sprites and builds a vertex, geometry and
 * pixel shader pipeline with no tessellation stages. GetVertexfetcher turns the flags into one
 * index per array, with the bits in the order the bool macros are declared on each field.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Sprite vertex fetch", SchaderCollectionStorage.PreferIsolated)]
    public class SpriteVertexFetchShaders : IDisposable
    {
        protected Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Vertex shaders needed to initiate vertex data for geometry shaders
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SpriteGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_CUSTOM_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderResource[] vs;

        /// <summary>
        /// Geometry shaders needed to works on vertex data
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SpriteGeometryFetch.fx", "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.Both)]
        protected GeometryShaderResource[] gs;

        /// <summary>
        /// Both selectors range 0 to 15. Example: with source color, object id and custom id on,
        /// and size and texturing off, the vertex index is 8 + 2 + 1 = 11 and the geometry index is
        /// 8 + 2 = 10.
        /// </summary>
        public PipelineState GetVertexfetcher(bool custopmObjectId, bool enableSize,
            GeometryRendererOptions rendererOptions, PixelShaderResource pixelShader)
        {
            int vs_sel = 0;
            if (rendererOptions.SourceProvidesColor) vs_sel += 8;
            if (enableSize) vs_sel += 4;
            if (rendererOptions.ObjectIdEnabled) vs_sel += 2;
            // The custom id bit counts only when object ids are enabled, so the vertex indices
            // with bit 1 set and bit 2 clear (1, 5, 9, 13) are never chosen.
            if (rendererOptions.ObjectIdEnabled && custopmObjectId) vs_sel++;

            var vs = this.vs[vs_sel];

            var gs_sel = 0;
            if (rendererOptions.SourceProvidesColor) gs_sel += 8;
            if (enableSize) gs_sel += 4;
            if (rendererOptions.ObjectIdEnabled) gs_sel += 2;
            // In the geometry shader the lowest bit is texturing rather than custom id, so the two
            // indices can differ.
            if (rendererOptions.TexturingEnabled) gs_sel++;
            var gs = this.gs[gs_sel];

            return PipelineState.VS_GS_PS(vs, gs, pixelShader);
        }

        public void Dispose()
        {
            Core.Utilities.SafeDisposeAll(vs);
            Core.Utilities.SafeDisposeAll(gs);
        }
    }
}
