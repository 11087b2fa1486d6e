/*
 * Chooses between a bounding box and a bounding sphere; BoundingBox is the zero default.
 */
namespace SeldaVik.Runtime
{
    public enum ViewportDisplayType 
    {
        BoundingBox,
        BoundingSphere
    }
}
