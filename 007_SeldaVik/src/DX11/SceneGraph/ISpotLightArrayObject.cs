/*
 * Exposes an array of spot lights and a single shared shadow flag.
 */
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ISpotLightArrayObject
    {
        SpotLight[] Light { get; }
        Boolean CastShadow { get; }
    }
}
