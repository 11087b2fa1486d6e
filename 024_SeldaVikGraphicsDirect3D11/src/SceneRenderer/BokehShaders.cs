/*
 * Supplies the two pipeline states of the bokeh pass. One pairs the shared full-screen triangle
 * vertex shader with PS_AppendSprites from Bokeh.fx; the other uses a vertex, geometry and pixel
 * shader trio from the same file for the sprites. The triangle collection is taken from the
 * device's factory in the constructor and handed back in Dispose, which also disposes the four
 * shader fields declared here.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

[ShaderCollection("Post : Bokeh", SchaderCollectionStorage.Default)]
public sealed class BokehShaders : IDisposable
{
    const string baseEffectPath = "/fx/scene/postprocessing/";
    readonly Direct3D11GraphicsDevice graphicsDevice;
    FullScreenTriangleShaders triShaders;

    [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "PS_AppendSprites", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_appendsprites;

    [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "VS_Sprite", ShaderByteCodeType.VertexShader)]
    VertexShaderResource vs_sprites;
    [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "GS_Sprite", ShaderByteCodeType.GeometryShader)]
    GeometryShaderResource gs_sprites;
    [ShaderDescriptor(baseEffectPath + "/Bokeh.fx", "PS_Sprite", ShaderByteCodeType.PixelShader)]
    PixelShaderResource ps_sprites;

    public PipelineState GetPipelineState_AppendSprites() => PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_appendsprites);
    /// <summary>
    /// This state uses no full-screen triangle and adds a geometry shader stage, so it does not
    /// depend on triShaders.
    /// </summary>
    public PipelineState GetPipelineState_RenderSprites() => PipelineState.VS_GS_PS(vs_sprites, gs_sprites, ps_sprites);

    public BokehShaders(Direct3D11GraphicsDevice graphicsDevice)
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
        Utilities.SafeDispose(ref ps_appendsprites);
        Utilities.SafeDispose(ref ps_sprites);
        Utilities.SafeDispose(ref gs_sprites);
        Utilities.SafeDispose(ref vs_sprites);
    }
}
