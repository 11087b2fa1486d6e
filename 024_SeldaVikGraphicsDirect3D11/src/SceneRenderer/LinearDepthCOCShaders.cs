/*
 * Picks one of three pixel shaders from LinearDepthAndCoc.fx according to LinearDepthCOCMode and
 * pairs it with the shared full-screen triangle vertex shader. The constructor borrows the
 * triangle collection from the device factory, and Dispose returns it and then disposes the three
 * pixel shaders.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

[ShaderCollection("Post : Depth to COC", SchaderCollectionStorage.Default)]
public sealed class LinearDepthCOCShaders : IDisposable
{
    /// <summary>
    /// Unlike the enums of the other collections in this folder, these values are not used as array
    /// indexes. GetPipelineState compares them one at a time.
    /// </summary>
    public enum LinearDepthCOCMode
    {
        DepthOnly,
        DepthCocPacked,
        DepthCocSOA
    }
    const string baseEffectPath = "/fx/scene/postprocessing/";
    Direct3D11GraphicsDevice graphicsDevice;
    FullScreenTriangleShaders triShaders;

    [ShaderDescriptor(baseEffectPath + "/LinearDepthAndCoc.fx", "PS_Depth", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_depth;

    [ShaderDescriptor(baseEffectPath + "/LinearDepthAndCoc.fx", "PS_DepthAndCOC_Packed", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_depth_coc_packed;

    [ShaderDescriptor(baseEffectPath + "/LinearDepthAndCoc.fx", "PS_DepthAndCOC_SOA", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_depth_coc_soa;

    public PipelineState GetPipelineState(LinearDepthCOCMode mode)
    {
        // Only the two COC modes are tested. DepthOnly, and any value cast from outside the enum,
        // falls through to ps_depth.
        if (mode == LinearDepthCOCMode.DepthCocPacked)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_depth_coc_packed);
        }
        else if (mode == LinearDepthCOCMode.DepthCocSOA)
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_depth_coc_soa);
        }
        else
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_depth);
        }
    }

    public LinearDepthCOCShaders(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
    }

    /// <summary>
    ///   Disposes all used resources
    /// </summary>
    public void Dispose()
    {
        // The triangle collection goes back to the factory that created it. Only the three pixel
        // shaders declared here are disposed directly.
        graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        Utilities.SafeDispose(ref ps_depth);
        Utilities.SafeDispose(ref ps_depth_coc_packed);
        Utilities.SafeDispose(ref ps_depth_coc_soa);
    }
}
