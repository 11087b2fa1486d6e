/*
 * Supplies vertex shaders and their geometry binding contexts for instanced world geometry through
 * IGeometryVertexFetcher. Four arrays, one for each entry point in InstancedGeometryFetch.fx, each
 * hold four entries from the ENABLE_OBJECT_ID and ENABLE_COLOR macros. GetBindingContext and
 * GetVertexfetcher use the same selection, so for equal options they return the binding context
 * and the shader of one array entry.
 */
using System;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Instanced geometry fetch", SchaderCollectionStorage.PreferIsolated)]
    public class WorldInstancedGeometryVertexFetchShaders : IGeometryVertexFetcher, IDisposable
    {
        protected Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        [ShaderMacro("BUFFER_DATA_MODE", "0")]
        protected VertexShaderWithBindingContext[] vs_posNorm;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS_Textured", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        [ShaderMacro("BUFFER_DATA_MODE", "0")]
        protected VertexShaderWithBindingContext[] vs_posNormUv;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS_TexturedTangent", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        [ShaderMacro("BUFFER_DATA_MODE", "0")]
        protected VertexShaderWithBindingContext[] vs_posNormUvTangent;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS_TexturedTangent_Tesselation", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        [ShaderMacro("BUFFER_DATA_MODE", "0")]
        protected VertexShaderWithBindingContext[] vs_posNormUvTangentTessel;

        /// <summary>
        /// In the index, object id adds 2 and color adds 1, giving 0 to 3. Tessellation takes
        /// priority over everything, then texturing with normal mapping, then texturing alone;
        /// normal mapping without texturing falls back to vs_posNorm. Example: with texturing and
        /// color on, and normal mapping and tessellation off, the method picks vs_posNormUv[1].
        /// </summary>
        public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
        {
            var vsSel = 0;
            if (rendererOptions.ObjectIdEnabled) vsSel += 2;
            if (rendererOptions.SourceProvidesColor) vsSel++;

            // The lambda is called at once and only gives the early returns a scope; it captures
            // the options parameter.
            Func<GeometryBindingContext> getBindingContext = () =>
            {
                if (rendererOptions.TesselationEnabled) return vs_posNormUvTangentTessel[vsSel].BindingContext;
                if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
                    return vs_posNormUvTangent[vsSel].BindingContext;
                if (rendererOptions.TexturingEnabled)
                    return vs_posNormUv[vsSel].BindingContext;
                return vs_posNorm[vsSel].BindingContext;
            };
            return getBindingContext();
        }

        /// <summary>
        /// Mirrors GetBindingContext step for step; changing the priority in one method but not the
        /// other would pair a shader with another entry's binding context.
        /// </summary>
        public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
        {
            var vsSel = 0;
            if (rendererOptions.ObjectIdEnabled) vsSel += 2;
            if (rendererOptions.SourceProvidesColor) vsSel++;

            Func<VertexShaderResource> getBindingContext = () =>
            {
                if (rendererOptions.TesselationEnabled) return vs_posNormUvTangentTessel[vsSel].VertexShader;
                if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
                    return vs_posNormUvTangent[vsSel].VertexShader;
                if (rendererOptions.TexturingEnabled)
                    return vs_posNormUv[vsSel].VertexShader;
                return vs_posNorm[vsSel].VertexShader;
            };
            return getBindingContext();
        }

        public void Dispose()
        {
            Core.Utilities.SafeDisposeAll(vs_posNorm);
            Core.Utilities.SafeDisposeAll(vs_posNormUv);
            Core.Utilities.SafeDisposeAll(vs_posNormUvTangent);
            Core.Utilities.SafeDisposeAll(vs_posNormUvTangentTessel);
        }
    }
}
