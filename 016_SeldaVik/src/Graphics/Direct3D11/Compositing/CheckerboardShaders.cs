/*
 * Supplies the pipeline state for drawing the checkerboard generator: a shared
 * full-screen-triangle vertex shader paired with one pixel shader from the Checkerboard effect
 * file.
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
    [ShaderCollection("Checkerboard", SchaderCollectionStorage.PreferShared)]
    public sealed class CheckerBoardShaders : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Obtained from the device's shader collection factory in the constructor and handed back
        /// with Release in Dispose, rather than disposed directly.
        /// </summary>
        private FullScreenTriangleShaders triShaders;

        const string baseEffectPath = "/fx/compositing/generators/";

        /// <summary>
        /// Not assigned in this class; the attribute names the effect file, the PS entry point and
        /// the pixel stage.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Checkerboard.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        public CheckerBoardShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        public PipelineState GetPipelineState()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps);
        }

    }
}
