/*
 * Supplies a Direct3D viewport through one read-only property.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using FeralTic.DX11;

namespace SeldaVik.DX11.Interfaces
{
    public interface IViewPortObject
    {
        Viewport Viewport { get; }
    }
}
