/*
 * Chooses a single geometry fetch shader from four entry points of one effect, each compiled with
 * and without the object id macro, and exposes its vertex shader or its binding context.
 * GetBindingContext and GetVertexfetcher walk the same decision chain, so changing one without the
 * other makes the shader and its binding context disagree. Dispose releases all four arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Geometry vertex fetch", SchaderCollectionStorage.Default)]
    public class GeometryVertexFetchShaders : IGeometryVertexFetcher, IDisposable
    {
        [ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNorm;

        [ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_Textured", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNormUv;

        [ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_TexturedTangent", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNormUvTangent;

        [ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_TexturedTangent_Tesselation", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs_posNormUvTangentTessel;

        public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
        {
            // Object id only picks between the two entries of whichever array is chosen below: 0
            // without it, 1 with it.
            int shaderIndex = rendererOptions.ObjectIdEnabled ? 1 : 0;

            // Tessellation is checked first and overrides every texturing or normal mapping
            // setting.
            if (rendererOptions.TesselationEnabled)
                return vs_posNormUvTangentTessel[shaderIndex].BindingContext;

            // Normal mapping counts only together with texturing. Normal mapping on its own falls
            // through to the untextured variant.
            if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
                return vs_posNormUvTangent[shaderIndex].BindingContext;

            if (rendererOptions.TexturingEnabled)
                return vs_posNormUv[shaderIndex].BindingContext;

            return vs_posNorm[shaderIndex].BindingContext;
        }

        public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
        {
            // Same chain as GetBindingContext. For example, object id on, texturing on and normal
            // mapping off returns vs_posNormUv[1].
            int shaderIndex = rendererOptions.ObjectIdEnabled ? 1 : 0;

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
            Core.Utilities.SafeDisposeAll(vs_posNorm);
            Core.Utilities.SafeDisposeAll(vs_posNormUv);
            Core.Utilities.SafeDisposeAll(vs_posNormUvTangent);
            Core.Utilities.SafeDisposeAll(vs_posNormUvTangentTessel);
        }
    }
}
