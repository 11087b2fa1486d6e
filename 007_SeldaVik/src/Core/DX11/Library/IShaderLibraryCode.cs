/*
 * Shader library snippet: include code, hidden constant buffer code, a call expression built from
 * an initial parameter, and applying values to an effect.
 */
using System;

using FeralTic.DX11;

namespace SeldaVik.Core.DX11.Library
{
    public interface IShaderLibraryCode
    {
        String IncludeCode { get; }

        String HiddenCbufferCode { get; }

        String FunctionCall(String initialparam);

        void Apply(EffectInstance effect);
    }
}
