/*
 * Exposes a read-only list of transform matrices.
 */
namespace SeldaVik.DX11.Interfaces
{
    using SharpDX;
    using System.Collections.Generic;

    public interface ITransformListObject
    {
        IReadOnlyList<Matrix> Matrices { get; }
    }
}
