/*
 * Names the three axis-aligned planes that the rectangle builders can place geometry in.
 */
namespace SeldaVik.Core.Graphics
{
    public enum PlaneAxis
    {
        XY,
        XZ,
        YZ
    }
}
