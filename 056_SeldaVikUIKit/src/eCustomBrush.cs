/*
 * Names the brushes that RenderBrushes.GetDefaultBrush maps, one entry for each value.
 */
namespace SeldaVik.UIKit
{
    public enum eCustomBrush
    {
        NodeBackGround,
        NodeBorder,
        NodeSelected,
        Black,
        Orange,
        Cyan
    }
}
