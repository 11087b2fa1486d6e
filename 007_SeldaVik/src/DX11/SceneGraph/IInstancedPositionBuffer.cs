/*
 * Updated from the parent and scene settings, it exposes a structured buffer of positions.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IInstancedPositionBuffer
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        DX11StructuredBuffer PositionBuffer { get; }

        
    }
}
