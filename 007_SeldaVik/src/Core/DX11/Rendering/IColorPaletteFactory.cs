/*
 * Exposes one color palette through a read-only Palette property.
 */
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Core.DX11.Rendering
{
    public interface IColorPaletteFactory
    {
        IColorPalette Palette { get; }
    }
}
