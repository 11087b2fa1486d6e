/*
 * Distinguishes directional, point and spot lights.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum LightType
    {
        Directional,
        Point,
        Spot
    }
}
