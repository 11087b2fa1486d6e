/*
 * Wraps an effect technique as an array of VolumeShaderPassInfo, one per pass in technique order,
 * built once in the constructor; VolumeShaderRenderer runs them in array order.
 */
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders;

public sealed class VolumeShaderTechniqueInfo
{
    VolumeShaderPassInfo[] passes;

    public VolumeShaderTechniqueInfo(EffectTechnique technique)
    {
        this.passes = new VolumeShaderPassInfo[technique.PassCount];

        for (int x = 0; x < technique.PassCount; x++)
        {
            this.passes[x] = new VolumeShaderPassInfo(technique.GetPassByIndex(x));
        }
    }

    public VolumeShaderPassInfo[] Passes => passes;
}
