/*
 * Exposes camera settings to scene graph consumers through one property.
 */
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Interfaces
{
    public interface ICameraObject
    {
        CameraSettings Camera { get; }
    }
}
