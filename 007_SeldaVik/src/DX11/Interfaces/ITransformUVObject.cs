/*
 * Supplies a matrix with the same shape as ITransformObject, but as a distinct type.
 */
using SharpDX;

namespace SeldaVik.DX11.Interfaces
{
    public interface ITransformUVObject
    {
        Matrix Matrix { get; }
    }
}
