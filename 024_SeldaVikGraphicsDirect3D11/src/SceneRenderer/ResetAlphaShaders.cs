/*
 * Supplies two full-screen pipeline states built from the PS_Stencil and PS_Depth entry points of
 * the reset alpha effect, each paired with the full-screen triangle vertex shader. The triangle
 * shaders come from the device's shader collection factory in the constructor and go back to it
 * through Release in Dispose.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Post : Reset Alpha", SchaderCollectionStorage.Default)]
    public sealed class ResetAlphaShaders : IDisposable
    {
        const string baseEffectPath = "/fx/scene/postprocessing/";

        [ShaderDescriptor(baseEffectPath + "/ResetAlpha.fx", "PS_Stencil", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_stencil;

        [ShaderDescriptor(baseEffectPath + "/ResetAlpha.fx", "PS_Depth", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_depth;

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Only usable between construction and Dispose, since it reads triShaders, which Dispose
        /// releases.
        /// </summary>
        public PipelineState GetPipelineState_Stencil()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,
                                      ps_stencil);
        }

        public PipelineState GetPipelineState_Depth()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,
                                      ps_depth);
        }

        public ResetAlphaShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                                        <FullScreenTriangleShaders>();
        }

        public void Dispose()
        {
            // The triangle shaders are released to the factory that created them, while the two
            // pixel shaders held here are disposed directly.
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);

            Utilities.SafeDispose(ref ps_stencil);
            Utilities.SafeDispose(ref ps_depth);
        }
    }
}
