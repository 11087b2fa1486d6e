/*
 * Adds an extension that turns an enum flag value into shader macros and gets an effect instance
 * of the given shader compiled with those macros.
 */
using FeralTic.DX11;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.DX11
{
    public static class EffectManagerExtensionMethods
    {
        public static EffectInstance GetInstanceWithFlags<TEnum>(this EffectManager effectManager, RenderDevice device, EvveTo.ShaderElement shaderElement, Enum macroFlags)
        {
            ShaderMacro[] d = FeralTic.FlagToMacros.GetMacros<TEnum>(macroFlags);
            
            // A new element carries the macros, and the passed element is left unchanged.
            var shader = new EvveTo.ShaderElement(shaderElement.Namespace, shaderElement.ShaderName, d);
            return effectManager.GetInstance(device, shader);
        }
    }
}
