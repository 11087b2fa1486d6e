/*
 * Holds the two vertex shaders from the structured buffer geometry fetch effect and returns the
 * one that matches the renderer options. Only the texturing flag decides which one, and Dispose
 * releases both.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Structured buffer vertex fetch", SchaderCollectionStorage.Default)]
    public class BufferVertexFetchShaders : IDisposable
    {
        protected Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor("/fx/scene/vertexfetch/BufferGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        protected VertexShaderWithBindingContext vs_posNorm;

        [ShaderDescriptor("/fx/scene/vertexfetch/BufferGeometryFetch.fx", "VS_Textured", ShaderByteCodeType.VertexShader)]
        protected VertexShaderWithBindingContext vs_posNormUv;

        public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
        {
            // Texturing selects the variant that also reads UVs. Every other option, including
            // object id, is ignored here.
            if (rendererOptions.TexturingEnabled)
                return vs_posNormUv.VertexShader;

            return vs_posNorm.VertexShader;
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs_posNorm);
            Utilities.SafeDispose(ref vs_posNormUv);
        }
    }
}
