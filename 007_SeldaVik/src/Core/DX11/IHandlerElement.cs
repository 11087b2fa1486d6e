/*
 * Shader handler contract: apply to an effect instance, supply its enabling macro, transform
 * shader source text through Replace, expose a library code builder, and raise InvalidateRequest.
 */
using System;
using FeralTic.DX11;

using SharpDX.Direct3D;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Core.DX11
{
    public interface IHandlerElement
    {
        void Apply(EffectInstance shader);
        ShaderMacro EnabledMacro { get; }

        String Replace(String code);

        LibraryCodeBuilder Builder { get; }
        
        event EventHandler InvalidateRequest;
    }
}
