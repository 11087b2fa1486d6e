/*
 * Shader variable named by a semantic, applied to an effect instance with scene settings.
 */
using FeralTic.DX11;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IRenderVariable
    {
        String Semantic { get; }

        void Apply(EffectInstance shaderinstance, SceneGraphSettings settings);
    }
}
