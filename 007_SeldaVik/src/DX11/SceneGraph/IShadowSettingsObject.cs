/*
 * Exposes shadow map settings held by an object.
 */
namespace SeldaVik.DX11.SceneGraph
{
    using SeldaVik.Core.Graphics.Lights;

    public interface IShadowSettingsObject
    {
        ShadowMapSettings ShadowsSettings { get; }
    }
}
