/*
 * Exposes one directional light and a flag for whether it casts shadows.
 */
using EvveTo.PostProcessing.Lights;
using System;
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.DX11.Interfaces.Lights
{
    public interface IDirectionalLightObject
    {
        DirectionalLight Light { get; }
        Boolean CastShadow { get; }
    }
}
