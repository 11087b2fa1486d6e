/*
 * Builds full-screen pipeline states that project a texture by pairing the shared full-screen
 * triangle vertex shader with one of two pixel shader arrays: the default one, or one compiled
 * with ENABLE_NORMAL_NDL set. The constructor must run first because it obtains the triangle
 * shaders from the device's factory. Dispose hands them back with Release before disposing the
 * pixel shader arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Post : Project texture", SchaderCollectionStorage.Default)]
    public sealed class ProjectTextureShaders : IDisposable
    {
        const string baseEffectPath = "/fx/scene/postprocessing/";

        [ShaderDescriptor(baseEffectPath + "/ProjectTexture.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("CLAMP_BORDER_COLOR", ShaderBoolMacro.Mode.Both)]
        PixelShaderResource[] ps_default;

        [ShaderDescriptor(baseEffectPath + "/ProjectTexture.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("CLAMP_BORDER_COLOR", ShaderBoolMacro.Mode.Both)]
        [ShaderMacro("ENABLE_NORMAL_NDL","1")]
        PixelShaderResource[] ps_ndl;

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        public PipelineState GetPipelineState(bool enable_border)
        {
            // enable_border maps to index 1 and its absence to index 0, and the array's order of
            // CLAMP_BORDER_COLOR variants must match.
            int ps_index = enable_border ? 1 : 0;

            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,
                                      ps_default[ps_index]);
        }

        public PipelineState GetPipelineState_Ndl(bool enable_border)
        {
            int ps_index = enable_border ? 1 : 0;

            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV,
                                      ps_ndl[ps_index]);
        }

        public ProjectTextureShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            // The triangle shaders are taken from the factory rather than created here, so Dispose
            // returns them with Release instead of disposing them.
            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                                        <FullScreenTriangleShaders>();
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);

            Core.Utilities.SafeDisposeAll(ps_default);
            Core.Utilities.SafeDisposeAll(ps_ndl);
        }
    }
}
