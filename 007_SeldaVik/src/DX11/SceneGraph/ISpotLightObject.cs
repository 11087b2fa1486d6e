/*
 * Exposes one spot light and a flag for whether it casts shadows.
 */
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ISpotLightObject
    {
        SpotLight Light { get; }
        Boolean CastShadow { get; }
    }
}
