/*
 * Exposes an array of point lights plus a single shadow flag for the whole array.
 */
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IPointLightArrayObject
    {
        PointLight[] Light { get; }
        Boolean CastShadow { get; }
    }
}
