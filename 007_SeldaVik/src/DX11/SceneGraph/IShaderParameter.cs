/*
 * Wraps a node parameter: accepts an effect variable and has two Apply calls, one of them taking
 * an effect instance.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IShaderParameter
    {
        INodeParameter RawParameter { get; }

        void SetVariable(EffectVariable variable);

        void Apply();

        void Apply(EffectInstance instance);
    }
}
