/*
 * Selects a face geometry fetch vertex shader by packing four renderer flags into an index from 0
 * to 15. Unlike the fetchers that implement IGeometryVertexFetcher, it returns the shader resource
 * directly and offers no binding context.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Face geometry vertex fetch", SchaderCollectionStorage.Default)]
    public class FaceGeometryVertexFetchShaders : IDisposable
    {
        protected Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor("/fx/scene/vertexfetch/FaceGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("FACE_MATERIAL", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_TANGENTS", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderResource[] vs;

        public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
        {
            // Material id adds 8, texturing 4, normal mapping 2 and object id 1. Texturing with
            // object id gives 4 + 1 = 5, and all four flags give 15, so the array must follow this
            // order.
            int shaderIndex = 0;

            if (rendererOptions.MaterialIdEnabled)
                shaderIndex += 8;

            if(rendererOptions.TexturingEnabled)
                shaderIndex += 4;

            if (rendererOptions.NormalMappingEnabled)
                shaderIndex += 2;
            
            if (rendererOptions.ObjectIdEnabled)
                shaderIndex += 1;

            return vs[shaderIndex];
        }

        public void Dispose()
        {
            Core.Utilities.SafeDisposeAll(vs);
        }
    }
}
