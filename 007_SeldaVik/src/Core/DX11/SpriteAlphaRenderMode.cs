/*
 * Alpha-channel blend choices for sprite rendering, with fixed numeric values 0 to 7.
 */
namespace SeldaVik.Core.DX11
{
    public enum SpriteAlphaRenderMode
    {
        Replace = 0,
        Preserve = 1,
        Normal = 2,
        NormalInvert = 3,
        Add = 4,
        Multiply = 5,
        Subtract = 6,
        ReverseSubtract = 7,
    }
}
