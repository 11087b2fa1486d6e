/*
 * Provides two full-screen pipeline states, one using the tonemap pixel shader and one using the
 * luminance map pixel shader, each paired with the full-screen triangle vertex shader. The
 * triangle shaders are obtained from the device's factory in the constructor and returned with
 * Release in Dispose, so the pipeline getters are only usable in between.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Post : Tonemap", SchaderCollectionStorage.Default)]
    public sealed class TonemapShaders : IDisposable
    {
        const string baseEffectPath = "/fx/scene/postprocessing/";

        [ShaderDescriptor(baseEffectPath + "/tonemap.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        [ShaderDescriptor(baseEffectPath + "/LuminanceMap.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_luminance;

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        public PipelineState GetPipelineState()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,
                                      ps);
        }

        /// <summary>
        /// Uses the same vertex shader as GetPipelineState; only the pixel shader differs.
        /// </summary>
        public PipelineState GetPipelineState_Luminance_Map()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,
                                      ps_luminance);
        }

        public TonemapShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                                        <FullScreenTriangleShaders>();
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);

            Utilities.SafeDispose(ref ps);
            Utilities.SafeDispose(ref ps_luminance);
        }
    }
}
