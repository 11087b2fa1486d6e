/*
 * Supplies two pipeline states for the generator registered as the "fbm texture" shader
 * collection, each pairing the shared full-screen-triangle vertex shader with a pixel shader from
 * iQNoise.fx.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ShaderCollection("fbm texture", SchaderCollectionStorage.PreferShared)]
    public sealed class iQNoiseShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/compositing/generators/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/iQNoise.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        /// <summary>
        /// Separate PS_Ridge entry point in the same file, selected through GetPipelineStateRidge.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/iQNoise.fx", "PS_Ridge", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_ridge;

        public PipelineState GetPipelineState()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
        }

        public PipelineState GetPipelineStateRidge()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_ridge);
        }

        /// <summary>
        /// Takes the triangle shaders from the device's collection factory; Dispose hands them back
        /// with Release.
        /// </summary>
        public iQNoiseShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Release returns the shared vertex shaders, and only the two pixel shaders are disposed
        /// directly.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps);
            Utilities.SafeDispose(ref ps_ridge);
        }
    }
}
