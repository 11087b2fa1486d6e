/*
 * Computes a light's view and projection matrices from scene settings and the light direction.
 */
namespace SeldaVik.DX11.Interfaces
{
    using SeldaVik.DX11.SceneGraph;
    using SharpDX;

    public interface ILightCameraBuilder
    {
        void Fit(SceneGraphSettings settings, Vector3 lightDir, out Matrix lightView, out Matrix lightProj);
    }
}
