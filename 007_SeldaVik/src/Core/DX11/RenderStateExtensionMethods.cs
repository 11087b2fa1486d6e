using SeldaVik.API;
using FeralTic.DX11;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Core.DX11;

public static class RenderStateExtensionMethods {
    /// <summary>
    /// defaultMode is not read; each parameter starts at a fixed preset, and the returned function
    /// looks up the state on every call so later changes to the parameter take effect.
    /// </summary>
    public static Func<BlendState> CreateBlendParameter(this INodeContainer container, string name, RenderDevice device, string? defaultMode = null) {
        var param = container.CreateParameter(name, BlendStatePreset.Opaque);
        return () => device.RenderStates.Blend.GetState(param.Value);
    }

    public static Func<DepthStencilState> CreateDepthParameter(this INodeContainer container, string name, RenderDevice device, string? defaultMode = null) {
        var param = container.CreateParameter(name, DepthStencilStatePreset.Default);
        return () => device.RenderStates.DepthStencil.GetState(param.Value);
    }

    public static Func<RasterizerState> CreateRasterizerParameter(this INodeContainer container, string name, RenderDevice device, string? defaultMode = null) {
        var param = container.CreateParameter(name, RasterizerStatePreset.Default);
        return () => device.RenderStates.Rasterizer.GetState(param.Value);
    }

    /// <summary>
    /// Sampler parameters start at linear clamp.
    /// </summary>
    public static Func<SamplerState> CreateSamplerParameter(this INodeContainer container, string name, RenderDevice device, string? defaultMode = null) {
        var param = container.CreateParameter(name, SamplerStatePreset.LinearClamp);
        return () => device.RenderStates.Sampler.GetState(param.Value);
    }

}
