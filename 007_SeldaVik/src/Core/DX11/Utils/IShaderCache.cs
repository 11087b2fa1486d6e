/*
 * Effect cache keyed by path and macro set: a lookup that reports a hit through its Boolean
 * result, and registration of effects.
 */
using FeralTic.DX11;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11.Utils
{
    public interface IShaderCache
    {
        bool GetShader(string path, ShaderMacro[] Defines, out DX11Effect effect);

        void RegisterFileShader(string path, ShaderMacro[] defines, DX11Effect effect);
    }
}
