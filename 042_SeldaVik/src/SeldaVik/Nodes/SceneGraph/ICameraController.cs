/*
 * Controller that also exposes camera settings through a read-only property.
 */
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
namespace SeldaVik.Nodes.SceneGraph
{
    public interface ICameraController : IController
    {
        CameraSettings Camera { get; }
    }
}
