/*
 * Pairs a spot light with a camera object, as the directional variant does.
 */
using EvveTo;
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ISpotLightShadowObject
    {
        SpotLight Light { get; }

        ICameraObject Camera { get; }
    }
}
