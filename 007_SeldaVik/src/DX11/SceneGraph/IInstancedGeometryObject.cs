/*
 * Instanced geometry updated from the parent and scene settings, exposing its instance vertex
 * buffer.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IInstancedGeometryObject
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        DX11VertexBuffer InstancedBuffer { get; }
    }
}
