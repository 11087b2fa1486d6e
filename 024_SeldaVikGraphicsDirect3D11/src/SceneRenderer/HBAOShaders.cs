/*
 * Gathers the shaders for the HBAO stage. Full-screen pixel passes cover linear depth with and
 * without MSAA, depth downsampling and two composites from MultiplyAO.fx. Compute shader arrays
 * cover the X and Y passes of HBAO_CS.hlsl and the blurs. Pixel passes are returned as pipeline
 * states built on the shared full-screen triangle vertex shader. Compute shaders are returned
 * directly, picked from their arrays by StepSize or KernelRadius. The class is not sealed and its
 * shader fields are protected, so subclasses can reach them. The constructor and Dispose borrow
 * and return the triangle collection through the device factory.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

[ShaderCollection("Post : HBAO", SchaderCollectionStorage.Default)]
public class HbaoShaders : IDisposable
{
    /// <summary>
    /// The values 1 to 8 map to array slots 0 to 7 by subtracting one in GetHBAOXCompute and
    /// GetHBAOYCompute.
    /// </summary>
    public enum StepSize : int
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
    }

    /// <summary>
    /// The even values 0 to 16 map to array slots 0 to 8 by halving in the blur getters.
    /// </summary>
    public enum KernelRadius : int
    {
        Zero = 0,
        Two = 2,
        Four = 4,
        Six = 6,
        Eight = 8,
        Ten = 10,
        Twelve = 12,
        Fourteen = 14,
        Sixteen = 16,
    }

    const string baseEffectPath = "/fx/scene/postprocessing/hbao";
    Direct3D11GraphicsDevice graphicsDevice;
    FullScreenTriangleShaders triShaders;

    [ShaderDescriptor(baseEffectPath + "/LinearizeDepthNoMSAA_PS.hlsl", "LinearizeDepthNoMSAA_PS11", ShaderByteCodeType.PixelShader)]
    protected PixelShaderResource ps_lineardepth_nomsaa;

    [ShaderDescriptor(baseEffectPath + "/ResolveAndLinearizeDepthMSAA_PS.hlsl", "ResolveAndLinearizeDepthMSAA_PS11", ShaderByteCodeType.PixelShader)]
    protected PixelShaderResource ps_resolve_lineardepth_msaa;

    [ShaderDescriptor(baseEffectPath + "/DownsampleDepth_PS.hlsl", "DownsampleDepth_PS11", ShaderByteCodeType.PixelShader)]
    protected PixelShaderResource ps_downsampledepth;

    [ShaderDescriptor(baseEffectPath + "/MultiplyAO.fx", "PS", ShaderByteCodeType.PixelShader)]
    protected PixelShaderResource ps_blurcomposite;
    [ShaderDescriptor(baseEffectPath + "/MultiplyAO.fx", "PS_Factor", ShaderByteCodeType.PixelShader)]
    protected PixelShaderResource ps_blurcomposite_factor;

    [ShaderDescriptor(baseEffectPath + "/HBAO_CS.hlsl", "HBAOX_CS11", ShaderByteCodeType.ComputeShader)]
    [ShaderEnumMacroRange("STEP_SIZE", typeof(StepSize))]
    protected ComputeShaderResource[] cs_hbaox;

    [ShaderDescriptor(baseEffectPath + "/HBAO_CS.hlsl", "HBAOY_CS11", ShaderByteCodeType.ComputeShader)]
    [ShaderEnumMacroRange("STEP_SIZE", typeof(StepSize))]
    protected ComputeShaderResource[] cs_hbaoy;

    /// <summary>
    /// Only the X blur has a half-resolution variant, which uses the UpsampleAndBlurX_CS11 entry
    /// point with HALF_RES_AO set to 1. The Y blur is declared only with HALF_RES_AO set to 0.
    /// </summary>
    [ShaderDescriptor(baseEffectPath + "/BlurX_CS.hlsl", "UpsampleAndBlurX_CS11", ShaderByteCodeType.ComputeShader)]
    [ShaderEnumMacroRange("KERNEL_RADIUS", typeof(KernelRadius))]
    [ShaderMacro("HALF_RES_AO", "1")]
    protected ComputeShaderResource[] cs_blurXHalfRes;

    [ShaderDescriptor(baseEffectPath + "/BlurX_CS.hlsl", "BlurX_CS11", ShaderByteCodeType.ComputeShader)]
    [ShaderEnumMacroRange("KERNEL_RADIUS", typeof(KernelRadius))]
    [ShaderMacro("HALF_RES_AO", "0")]
    protected ComputeShaderResource[] cs_blurXFullRes;

    [ShaderDescriptor(baseEffectPath + "/BlurY_CS.hlsl", "BlurY_CS11", ShaderByteCodeType.ComputeShader)]
    [ShaderEnumMacroRange("KERNEL_RADIUS", typeof(KernelRadius))]
    [ShaderMacro("HALF_RES_AO", "0")]
    protected ComputeShaderResource[] cs_blurYFullRes;

    public PipelineState GetLinearDepthPipelineState() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_lineardepth_nomsaa);
    public PipelineState GetLinearDepthPipelineStateMsaa() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_resolve_lineardepth_msaa);
    public PipelineState GetDownsampleDepthPipelineState() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_downsampledepth);
    public PipelineState GetCompositePipelineState() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_blurcomposite);
    public PipelineState GetCompositeFactorPipelineState() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_blurcomposite_factor);

    public ComputeShaderResource GetHBAOXCompute(StepSize stepSize)
    {
        int index = (int)stepSize;
        // StepSize.Three gives index 3 and slot 2. A value cast from 0 would give -1 and throw
        // IndexOutOfRangeException.
        return cs_hbaox[index-1];
    }

    public ComputeShaderResource GetHBAOYCompute(StepSize stepSize)
    {
        int index = (int)stepSize;
        return cs_hbaoy[index-1];
    }

    public ComputeShaderResource GetBlurXCompute(KernelRadius kernelRadius)
    {
        int index = (int)kernelRadius;
        // KernelRadius.Ten gives 10 / 2 = 5, the sixth slot, and Zero gives slot 0. Because of
        // integer division, an odd value cast in would share the slot of the even value just below
        // it.
        return cs_blurXFullRes[index/2];
    }

    public ComputeShaderResource GetBlurXCompute_Upsample(KernelRadius kernelRadius)
    {
        int index = (int)kernelRadius;
        // Uses the same halving as GetBlurXCompute, but reads the HALF_RES_AO 1 array.
        return cs_blurXHalfRes[index / 2];
    }

    public ComputeShaderResource GetBlurYCompute(KernelRadius kernelRadius)
    {
        int index = (int)kernelRadius;
        // Uses the same halving layout as the X blur getters.
        return cs_blurYFullRes[index / 2];
    }

    public HbaoShaders(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
    }

    /// <summary>
    ///   Disposes all used resources
    /// </summary>
    public void Dispose()
    {
        // The five single pixel shaders use SafeDispose and the five compute arrays use
        // SafeDisposeAll, after the shared triangle collection is released.
        graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        Utilities.SafeDispose(ref ps_lineardepth_nomsaa);
        Utilities.SafeDispose(ref ps_resolve_lineardepth_msaa);
        Utilities.SafeDispose(ref ps_downsampledepth);
        Utilities.SafeDispose(ref ps_blurcomposite);
        Utilities.SafeDispose(ref ps_blurcomposite_factor);
        Utilities.SafeDisposeAll(cs_hbaox);
        Utilities.SafeDisposeAll(cs_hbaoy);
        Utilities.SafeDisposeAll(cs_blurXHalfRes);
        Utilities.SafeDisposeAll(cs_blurXFullRes);
        Utilities.SafeDisposeAll(cs_blurYFullRes);
    }
}
