/*
 * Chooses among fog pixel shader variants and pairs the chosen one with the shared full-screen
 * triangle vertex shader. The plain fog variants sit in one array indexed by three feature flags.
 * The volume and volumetric variants sit in arrays with one slot per StepCount value, and volume
 * fog is split into separate sun and no-sun arrays. The triangle collection comes from the
 * device's factory in the constructor and goes back to it in Dispose, which then disposes the four
 * arrays.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

[ShaderCollection("Post : Fog", SchaderCollectionStorage.Default)]
public sealed class FogShaders : IDisposable
{
    /// <summary>
    /// The values are the step counts themselves, not array indexes. Both getters translate each
    /// value to its declaration position before indexing.
    /// </summary>
    public enum StepCount : int
    {
        _2 = 2,
        _4 = 4,
        _8 = 8,
        _16 = 16,
        _32 = 32,
        _64 = 64,
        _96 = 96,
        _128 = 128,
        _256 = 256,
    }
    const string baseEffectPath = "/fx/scene/postprocessing/";
    Direct3D11GraphicsDevice graphicsDevice;
    FullScreenTriangleShaders triShaders;

    /// <summary>
    /// The three bool macros with Mode.Both sit on one array. GetPipelineState reads it at indexes
    /// 0 to 7, one for each on/off combination of the three flags.
    /// </summary>
    [ShaderDescriptor(baseEffectPath + "/Fog.fx", "PS", ShaderByteCodeType.PixelShader)]
    [ShaderBoolMacro("ENABLE_SUN", ShaderBoolMacro.Mode.Both)]
    [ShaderBoolMacro("ENABLE_PLANE", ShaderBoolMacro.Mode.Both)]
    [ShaderBoolMacro("ENABLE_DENSITY_MAP", ShaderBoolMacro.Mode.Both)]

    PixelShaderResource[] pixelShaders;

    [ShaderDescriptor(baseEffectPath + "/Fog_Volume.fx", "PS", ShaderByteCodeType.PixelShader)]
    [ShaderMacro("ENABLE_SUN", "1")]
    [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
    PixelShaderResource[] pixelShaders_Volume_Sun;

    [ShaderDescriptor(baseEffectPath + "/Fog_Volume.fx", "PS", ShaderByteCodeType.PixelShader)]
    [ShaderMacro("ENABLE_SUN", "0")]
    [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
    PixelShaderResource[] pixelShaders_Volume_NoSun;

    [ShaderDescriptor(baseEffectPath + "/VolumetricFog.fx", "PS", ShaderByteCodeType.PixelShader)]
    [ShaderEnumMacroRange("NB_STEPS", typeof(StepCount))]
    PixelShaderResource[] pixelShaders_Volumetric;

    public FogShaders(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
    }

    public PipelineState GetPipelineState(bool enableSun, bool enablePlane, bool enableDensityMap)
    {
        // The flags are packed as bits: sun 4, plane 2, density map 1. For example, sun on, plane
        // off and density map on give 4 + 0 + 1 = 5.
        int index = enableSun ? 4 : 0;
        if (enablePlane) index += 2;
        if (enableDensityMap) index += 1;
        PixelShaderResource res = pixelShaders[index];
        return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, res);
    }

    public PipelineState GetPipelineState_Volume(bool enableSun, StepCount stepCount)
    {
        int index = 0;
        // Maps each step count to its position in StepCount, so _96 becomes 6 and _256 becomes 8.
        // A value outside the enum leaves index at 0, which is the _2 slot.
        switch (stepCount)
        {
            case StepCount._2: index = 0; break;
            case StepCount._4: index = 1; break;
            case StepCount._8: index = 2; break;
            case StepCount._16: index = 3; break;
            case StepCount._32: index = 4; break;
            case StepCount._64: index = 5; break;
            case StepCount._96: index = 6; break;
            case StepCount._128: index = 7; break;
            case StepCount._256: index = 8; break;
            default: break;
        }
        // The sun and no-sun arrays share one index layout, so the same index serves both.
        var set = enableSun ? pixelShaders_Volume_Sun : pixelShaders_Volume_NoSun;
        return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, set[index]);
    }

    public PipelineState GetPipelineState_Volumetric(StepCount stepCount)
    {
        int index = 0;
        // This is the same mapping as in GetPipelineState_Volume. Both switches must stay in step
        // with each other and with the members of StepCount.
        switch (stepCount)
        {
            case StepCount._2: index = 0; break;
            case StepCount._4: index = 1; break;
            case StepCount._8: index = 2; break;
            case StepCount._16: index = 3; break;
            case StepCount._32: index = 4; break;
            case StepCount._64: index = 5; break;
            case StepCount._96: index = 6; break;
            case StepCount._128: index = 7; break;
            case StepCount._256: index = 8; break;
            default: break;
        }
        var set = pixelShaders_Volumetric;
        return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, set[index]);
    }
    /// <summary>
    ///   Disposes all used resources
    /// </summary>
    public void Dispose()
    {
        graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        Utilities.SafeDisposeAll(pixelShaders);
        Utilities.SafeDisposeAll(pixelShaders_Volume_NoSun);
        Utilities.SafeDisposeAll(pixelShaders_Volume_Sun);
        Utilities.SafeDisposeAll(pixelShaders_Volumetric);
    }
}
