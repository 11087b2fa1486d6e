/*
 * Filtered buffer set updated from the parent and scene settings: positions, normals and an ID
 * lookup buffer, plus an IsValid flag.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IFilteredPositionBuffer
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        Boolean IsValid { get; }

        DX11StructuredBuffer PositionBuffer { get; }

        DX11StructuredBuffer NormalsBuffer { get; }

        DX11StructuredBuffer IDLookupBuffer { get; }
    }
}
