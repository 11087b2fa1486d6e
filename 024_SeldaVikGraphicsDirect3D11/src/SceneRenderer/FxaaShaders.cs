/*
 * Selects one pixel shader variant from fxaa.fx per FxaaQuality level and pairs it with the shared
 * full-screen triangle vertex shader. The triangle collection is borrowed from the device's
 * factory in the constructor and returned in Dispose, which also disposes the variant array.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

[ShaderCollection("Post : Fxaa", SchaderCollectionStorage.Default)]
public sealed class FxaaShaders : IDisposable
{
    /// <summary>
    /// The members take the default values 0 to 4 and are used directly as indexes into
    /// pixelShaders, so reordering or inserting members changes which variant a level gets.
    /// </summary>
    public enum FxaaQuality : int
    {
        Lowest,
        Low,
        Medium,
        High,
        Highest,
    }
    const string baseEffectPath = "/fx/scene/postprocessing/";
    Direct3D11GraphicsDevice graphicsDevice;
    FullScreenTriangleShaders triShaders;

    [ShaderDescriptor(baseEffectPath + "/fxaa.fx", "PS", ShaderByteCodeType.PixelShader)]
    [ShaderEnumMacroRange("FXAA_PRESET", typeof(FxaaQuality))]
    PixelShaderResource[] pixelShaders;

    public PipelineState GetPipelineState(FxaaQuality quality)
    {
        // Medium casts to 2 and picks the third element. A value cast from outside 0 to 4 is not
        // checked here and would throw IndexOutOfRangeException.
        PixelShaderResource res = pixelShaders[(int)quality];
        return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, res);
    }

    public FxaaShaders(Direct3D11GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.PreferShared);
    }

    /// <summary>
    ///   Disposes all used resources
    /// </summary>
    public void Dispose()
    {
        graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        Utilities.SafeDisposeAll(pixelShaders);
    }
}
