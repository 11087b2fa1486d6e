/*
 * Supplies the two pipeline variants LiquidDepthBlur uses, pairing one full-screen triangle vertex
 * shader with a pixel shader built with ENABLE_COLOR off or on. The constructor borrows the vertex
 * shader from a FullScreenTriangleShaders collection, and Dispose releases that collection and
 * disposes the pixel shaders.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Depth blur liquid", SchaderCollectionStorage.Default)]
    public class LiquidDepthShaders:IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;
        VertexShaderResource fulltri;


        [ShaderDescriptor( "/fx/algorithms//fluids/LiquidDepthBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.Both)]
        PixelShaderResource[] ps;


        public PipelineState GetPipeline(bool enableColor)
        {
            // Index 0 is taken as the variant without color and index 1 as the one with it, so the
            // ps array must hold both in that order.
            var index = enableColor ? 1 : 0;
            return PipelineState.VSPS(fulltri, ps[index]);
        }


        public LiquidDepthShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
            this.fulltri = triShaders.VS_FullScreenTriangle_Position_UV;
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps);
        }

    }
}
