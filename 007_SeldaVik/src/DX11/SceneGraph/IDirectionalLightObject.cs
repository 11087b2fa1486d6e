/*
 * Describes a directional light for the scene graph. It is updated from scene settings and exposes
 * a shadow flag, its light data, its cameras and a shadow override.
 */
namespace SeldaVik.DX11.SceneGraph
{
    using EvveTo;
    using EvveTo.PostProcessing.Lights;
    using SeldaVik.Core.Graphics.Lights;
    using System.Collections.Generic;

    public interface IDirectionalLightObject
    {
        void Update(SceneGraphSettings settings);

        bool CastShadow { get; }

        DirectionalLight Light { get; }

        List<ICameraObject> Camera { get; }

        IShadowOverride Override { get; }
    }
}
