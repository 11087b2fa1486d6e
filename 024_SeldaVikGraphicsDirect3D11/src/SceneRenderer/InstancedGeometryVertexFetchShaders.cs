/*
 * Selects an instanced geometry fetch shader in two steps: an index built from three flags picks
 * the entry, and tessellation, texturing and normal mapping pick which of four entry point arrays
 * to read. Each array is compiled with three boolean macros. GetBindingContext and
 * GetVertexfetcher repeat identical logic so the binding context and the vertex shader for one set
 * of options match, and they must be changed together.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Instanced geometry fetch", SchaderCollectionStorage.Default)]
    public class InstancedGeometryVertexFetchShaders : IGeometryVertexFetcher, IDisposable
    {
        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNorm;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS_Textured", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNormUv;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS_TexturedTangent", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNormUvTangent;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", "VS_TexturedTangent_Tesselation", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNormUvTangentTessel;

        public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
        {
            // Object id adds 4, size 2 and color 1, giving 0 to 7. For example, object id with
            // color but no size yields 4 + 1 = 5. The same index is used in whichever array is
            // chosen, so every array must order its entries this way.
            int shaderIndex = 0;

            if (rendererOptions.ObjectIdEnabled)
                shaderIndex += 4;

            if (rendererOptions.SourceProvidesSize)
                shaderIndex += 2;

            if (rendererOptions.SourceProvidesColor)
                shaderIndex += 1;

            // Tessellation takes precedence, then texturing with normal mapping, then texturing
            // alone. Normal mapping without texturing uses the plain position and normal variant.
            if (rendererOptions.TesselationEnabled)
                return vs_posNormUvTangentTessel[shaderIndex].BindingContext;

            if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
                return vs_posNormUvTangent[shaderIndex].BindingContext;

            if (rendererOptions.TexturingEnabled)
                return vs_posNormUv[shaderIndex].BindingContext;

            return vs_posNorm[shaderIndex].BindingContext;
        }

        public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
        {
            // Mirrors the index built in GetBindingContext. For example, size and color without
            // object id gives 2 + 1 = 3, and with texturing only that returns vs_posNormUv[3].
            int shaderIndex = 0;

            if (rendererOptions.ObjectIdEnabled)
                shaderIndex += 4;

            if (rendererOptions.SourceProvidesSize)
                shaderIndex += 2;

            if (rendererOptions.SourceProvidesColor)
                shaderIndex += 1;

            if (rendererOptions.TesselationEnabled)
                return vs_posNormUvTangentTessel[shaderIndex].VertexShader;

            if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
                return vs_posNormUvTangent[shaderIndex].VertexShader;

            if (rendererOptions.TexturingEnabled)
                return vs_posNormUv[shaderIndex].VertexShader;

            return vs_posNorm[shaderIndex].VertexShader;
        }

        public void Dispose()
        {
            // All four variant arrays are released, not only those whose shaders were requested.
            Core.Utilities.SafeDisposeAll(vs_posNorm);
            Core.Utilities.SafeDisposeAll(vs_posNormUv);
            Core.Utilities.SafeDisposeAll(vs_posNormUvTangent);
            Core.Utilities.SafeDisposeAll(vs_posNormUvTangentTessel);
        }
    }
}
