/*
 * Displaces positions from a read buffer into a write buffer on a render context, returning a
 * Boolean result.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace SeldaVik.Core.DX11.Rendering
{
    public interface ICell2dVertexDisplacer
    {
        Boolean Displace(RenderContext context, DX11StructuredBuffer readposition, DX11StructuredBuffer writeposition);
    }
}
