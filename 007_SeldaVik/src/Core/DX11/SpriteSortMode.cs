/*
 * Sprite ordering choices: the order submitted, or that order reversed.
 */
namespace SeldaVik.Core.DX11
{
    public enum SpriteSortMode
    {
        UserOrder = 0,
        ReverseOrder = 1,
    }
}
