/*
 * Supplies pipeline states for the vignette effect, pairing the shared full-screen-triangle vertex
 * shader with either of two builds of the same PS entry point.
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
    [ShaderCollection("Vignette", SchaderCollectionStorage.PreferShared)]
    public sealed class VignetteShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/compositing/effects/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/Vignette.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        /// <summary>
        /// Same file and entry point as ps, compiled with USE_MASK defined to 1;
        /// GetPipelineStateMask selects this build.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Vignette.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("USE_MASK", "1")]
        PixelShaderResource ps_mask;

        /// <summary>
        /// Returns the build without USE_MASK; GetPipelineStateMask gives the masked variant.
        /// </summary>
        public PipelineState GetPipelineState()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
        }
        public PipelineState GetPipelineStateMask()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask);
        }

        public VignetteShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Releases the shared triangle shaders through the factory that created them and disposes
        /// both pixel shader builds.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps);
            Utilities.SafeDispose(ref ps_mask);
        }
    }
}
