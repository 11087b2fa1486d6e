/*
 * Coordinate spaces a sprite can be placed in: object, layer or world.
 */
namespace SeldaVik.Core.DX11
{
    public enum SpriteSpace
    {
        Object = 0,
        Layer = 1,
        World = 2,
    }
}
