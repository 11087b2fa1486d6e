/*
 * Hands out Direct3D 11 pipeline states for the bloom post-processing passes, each pairing the
 * full-screen triangle vertex shader from a FullScreenTriangleShaders collection with one pixel
 * shader entry point from Bloom.fx. The constructor takes the triangle collection from the
 * device's factory with PreferShared storage, and Dispose hands it back through Release before
 * disposing the pixel shader fields, so the two calls belong together. The getters read the fields
 * on every call and only combine them. The pixel shader fields are assigned nowhere in this class
 * and are described only by their ShaderDescriptor attributes.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

[ShaderCollection("Post : Bloom", SchaderCollectionStorage.Default)]
public sealed class BloomShaders : IDisposable
{
    const string baseEffectPath = "/fx/scene/postprocessing/";
    /// <summary>
    /// Kept so that Dispose can reach the same factory that created triShaders.
    /// </summary>
    readonly Direct3D11GraphicsDevice graphicsDevice;
    FullScreenTriangleShaders triShaders;

    /// <summary>
    /// All eleven getters use the same vertex shader and differ only in the pixel shader field they
    /// pair with it. Adding a pass variant therefore takes a field, a getter and a Dispose line.
    /// </summary>
    public PipelineState GetPipelineState_BrightPass() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass);
    public PipelineState GetPipelineState_BrightPass_Stencil() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_stencil);
    public PipelineState GetPipelineState_BrightPass_Stencil_Over() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_stencil_over);
    /// <summary>
    /// The fields behind the Map getters use entry point names with Stencil before Map, the reverse
    /// of the getter names.
    /// </summary>
    public PipelineState GetPipelineState_BrightPass_Map_Stencil() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_map_stencil);
    public PipelineState GetPipelineState_BrightPass_Map_Stencil_Over() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_map_stencil_over);
    public PipelineState GetPipelineState_BlurX() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_gaussianx);
    public PipelineState GetPipelineState_BlurY() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_gaussiany);
    public PipelineState GetPipelineState_Composite() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_composite);
    public PipelineState GetPipelineState_Tent_Down() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_tentdown);
    public PipelineState GetPipelineState_Tent_Up() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_tentup);
    public PipelineState GetPipelineState_Tent_Composite() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_tent_composite);

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_brightPass;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_brightPass_stencil;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil_Over", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_brightPass_stencil_over;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil_Map", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_brightPass_map_stencil;
    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil_Map_Over", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_brightPass_map_stencil_over;

    /// <summary>
    /// ps_gaussianx and ps_gaussiany name the same PS_GaussianBlur entry point. The only difference
    /// is the BLUR_Y macro set to 1 on the second, so the blur direction is fixed when each shader
    /// is built.
    /// </summary>
    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_GaussianBlur", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_gaussianx;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_GaussianBlur", ShaderByteCodeType.PixelShader)]
    [ShaderMacro("BLUR_Y", "1")]
    PixelShaderResource ps_gaussiany;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Tent_Downsample", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_tentdown;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Tent_Upsample", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_tentup;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Composite", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_composite;

    [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Tent_Composite", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_tent_composite;

    public BloomShaders(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        // This is requested with PreferShared storage, unlike the Default storage on this class's
        // own attribute. It is returned to the factory in Dispose rather than disposed directly.
        triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
    }

    /// <summary>
    ///   Disposes all used resources
    /// </summary>
    public void Dispose()
    {
        // Released through the factory instead of SafeDispose, because the triangle collection
        // came from the factory. Every collection in this folder requests it the same way.
        graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        Utilities.SafeDispose(ref ps_brightPass);
        Utilities.SafeDispose(ref ps_brightPass_stencil);
        Utilities.SafeDispose(ref ps_brightPass_stencil_over);
        Utilities.SafeDispose(ref ps_brightPass_map_stencil);
        Utilities.SafeDispose(ref ps_brightPass_map_stencil_over);
        Utilities.SafeDispose(ref ps_gaussianx);
        Utilities.SafeDispose(ref ps_gaussiany);
        Utilities.SafeDispose(ref ps_composite);
        Utilities.SafeDispose(ref ps_tentdown);
        Utilities.SafeDispose(ref ps_tentup);
        Utilities.SafeDispose(ref ps_tent_composite);
    }
}
