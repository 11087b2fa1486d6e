/*
 * Supplies the pipeline state for the UV remap effect: the shared full-screen-triangle vertex
 * shader with the PS entry point of the UVRemap effect file.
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
    [ShaderCollection("UV Remap", SchaderCollectionStorage.PreferShared)]
    public sealed class UVRemapShaders : IDisposable
    {
        private const string baseEffectPath = "/fx/compositing/effects/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        [ShaderDescriptor(baseEffectPath + "/UVRemap.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        public PipelineState GetPipelineState()
        {
            // Unlike the other shader sets in this namespace, this pairs the position-only
            // triangle vertex shader rather than the position-and-UV one.
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position, ps);
        }

        public UVRemapShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        /// <summary>
        /// Returns the shared triangle shaders to the factory instead of disposing them, then
        /// disposes the pixel shader this class holds.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps);
        }
    }
}
