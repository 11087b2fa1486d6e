/*
 * Sub-shader script contract: it takes template code, binds to an effect instance under an
 * interface name, applies, exposes its include handler, and raises Changed and ParamChanged.
 */
using FeralTic.DX11;
using SeldaVik.Patches;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ISubShaderScriptObject
    {
        void SetTemplate(String code);

        void Bind(EffectInstance instance, String interfacename, Boolean updateevent);

        void Apply(EffectInstance instance);

        SubShaderIncludeHandler Handler { get; }
        event EventHandler Changed;

        event EventHandler ParamChanged;
    }
}

namespace SeldaVik.Patches.DX11
{
    /// <summary>
    /// Callback taking an effect instance, declared under a separate namespace in this file.
    /// </summary>
    public delegate void SubShaderCompiledDelegate(EffectInstance instance);
}
