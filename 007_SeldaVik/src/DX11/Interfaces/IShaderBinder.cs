/*
 * Takes an effect instance to attach and offers a parameterless Bind call.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SharpDX.Direct3D11;

using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Interfaces
{
    public interface IShaderBinder
    {
        void AttachShader(EffectInstance instance);

        void Bind();
    }
}
