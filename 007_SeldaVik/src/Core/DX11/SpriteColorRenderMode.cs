/*
 * Color blend choices for sprite rendering, including mask-driven and preserving modes, numbered 0
 * to 6.
 */
namespace SeldaVik.Core.DX11
{
    public enum SpriteColorRenderMode
    {
        Solid = 0,
        AlphaBlend = 1,
        PreMultipliedAlphaBlend = 2,
        Additive = 3,
        AlphaBlendFromMask = 4,
        AlphaBlendFromMaskInverted = 5,
        Preserve = 6,
    }
}
