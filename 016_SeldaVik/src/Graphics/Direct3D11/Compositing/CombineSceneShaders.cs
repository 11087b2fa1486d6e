/*
 * Shader collection that pairs a vertex shader from VertexTransform.fx with the PS_Blend pixel
 * shader of CombineScenes.fx into one pipeline. The fields carry descriptors naming file and entry
 * point and are not assigned in this class.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary> 알파 채널의 경우 따로 블렌딩하는 CombineScene Shaders </summary>
    [ShaderCollection("Combine scenes", SchaderCollectionStorage.Default)]
    public sealed class CombineSceneShaders : IDisposable
    {
        const string basePath = "/fx/compositing/";

        [ShaderDescriptor(basePath + "/VertexTransform.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs;
        [ShaderDescriptor(basePath + "/CombineScenes.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        /// <summary>
        /// Builds a new pipeline state from the two shaders on every read of the property.
        /// </summary>
        public PipelineState GetPipeline => PipelineState.VSPS(vs, ps);

        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref ps);
        }

    }
}
