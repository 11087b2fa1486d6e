/*
 * Pairs a directional light with a camera object.
 */
using EvveTo;
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IDirectionalLightShadowObject
    {
        DirectionalLight Light { get; }

        ICameraObject Camera { get; }
    }
}
