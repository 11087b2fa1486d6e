/*
 * Selects fitting shadows to the camera, to a bounding box or to depth.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum ShadowFitMode
    {
        Camera,
        BoundingBox,
        Depth
    }
}
