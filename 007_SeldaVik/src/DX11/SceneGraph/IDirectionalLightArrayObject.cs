/*
 * Exposes a directional light and a shadow flag, with the same shape as IDirectionalLightObject.
 */
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IDirectionalLightArrayObject
    {
        DirectionalLight Light { get; }
        Boolean CastShadow { get; }
    }
}
