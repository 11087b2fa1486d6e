/*
 * Exposes a filtered structured buffer as its single member.
 */
using FeralTic.DX11.Resources;

namespace SeldaVik.DX11.Interfaces
{
    public interface ILookupTableBuilder
    {
        DX11StructuredBuffer FilteredBuffer { get; }
    }
}
