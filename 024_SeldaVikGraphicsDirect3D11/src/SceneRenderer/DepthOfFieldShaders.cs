/*
 * Provides the single pipeline state for the disc depth-of-field pass, combining the shared
 * full-screen triangle vertex shader with the PS entry point of DepthOfField_Disc.fx. The
 * constructor borrows the triangle collection from the device's shader factory, and Dispose
 * returns it before disposing the pixel shader.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

[ShaderCollection("Post : Depth of field", SchaderCollectionStorage.Default)]
public sealed class DepthOfFieldShaders : IDisposable
{
    const string baseEffectPath = "/fx/scene/postprocessing/";
    Direct3D11GraphicsDevice graphicsDevice;
    FullScreenTriangleShaders triShaders;

    [ShaderDescriptor(baseEffectPath + "/DepthOfField_Disc.fx", "PS", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps;

    public PipelineState GetPipelineState() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);

    public DepthOfFieldShaders(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
    }

    /// <summary>
    ///   Disposes all used resources
    /// </summary>
    public void Dispose()
    {
        // The collection is returned to the factory, not disposed, because it was obtained with
        // PreferShared storage.
        graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        Utilities.SafeDispose(ref ps);
    }
}
