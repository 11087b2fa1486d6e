/*
 * Provides arrays of point, directional and spot lights through three read-only properties.
 */
using EvveTo.PostProcessing.Lights;
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.DX11.SceneGraph
{
    public interface ILightProviderObject
    {
        PointLight[] PointLights { get; }

        DirectionalLight[] DirectionalLighet { get; }

        SpotLight[] SpotLights { get; }
    }
}
