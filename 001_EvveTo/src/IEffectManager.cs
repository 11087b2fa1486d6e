using FeralTic.DX11;
using SharpDX.Direct3D;

namespace EvveTo
{
    /// <summary>
    /// Hands out effect instances compiled from the effect folder, by dotted name or by shader
    /// element (namespace, name and macros).
    /// </summary>
    public interface IEffectManager
    {
        EffectInstance GetInstance(RenderDevice device, string path, ShaderMacro[] macros = null);

        EffectInstance GetInstance(RenderDevice device, ShaderElement path);
    }
}
