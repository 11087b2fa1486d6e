/*
 * Exposes a render state through a single read-only property.
 */
using FeralTic.DX11;

namespace SeldaVik.DX11.Interfaces
{
    public interface IStateObject
    {
        RenderState State { get; }
    }
}
