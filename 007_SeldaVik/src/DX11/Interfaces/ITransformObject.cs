/*
 * Supplies one transform matrix through a read-only property.
 */
using SharpDX;

namespace SeldaVik.DX11.Interfaces
{
    public interface ITransformObject
    {
        Matrix Matrix { get; }
    }
}
