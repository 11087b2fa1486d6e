/*
 * Returns camera settings for a numbered view of a multi-view camera.
 */
namespace SeldaVik.DX11.Interfaces
{
    using EvveTo;

    public interface IMultiViewCameraObject
    {
        CameraSettings GetCamera(int index);
    }
}
