/*
 * Names the three coordinate axes, X, Y and Z.
 */
namespace SeldaVik.Core.Maths
{
    public enum Axis
    {
        X, Y, Z
    }
}
