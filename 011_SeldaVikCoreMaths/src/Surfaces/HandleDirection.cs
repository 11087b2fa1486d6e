/*
 * Names four handle directions: left, right, top and bottom.
 */
namespace SeldaVik.Core.Maths.Surfaces
{
    public enum HandleDirection
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
