/*
 * Selects flat, Phong or plane-normal tessellation.
 */
namespace SeldaVik.Core.Graphics
{
    public enum TesselationMode
    {
        Flat,
        Phong,
        PlaneNormal
    }
}
