/*
 * Exposes one point light and a flag for whether it casts shadows.
 */
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;
using FeralTic.DX11;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IPointLightObject
    {
        PointLight Light { get; }
        Boolean CastShadow { get; }
    }
}
