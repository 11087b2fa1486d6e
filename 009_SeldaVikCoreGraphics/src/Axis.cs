/*
 * Names the three coordinate axes as the enumeration values X, Y and Z.
 */
namespace SeldaVik.Core.Graphics
{
    public enum Axis
    {
        X,
        Y,
        Z,
    }
}
