/*
 * Segment geometry updated from the parent and scene settings, exposing position and index buffers
 * and drawing itself on a render context.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Interfaces
{
    public interface ISegmentGeometryObject
    {
        void Update(IRenderObject parent, SceneGraphSettings settings);

        DX11StructuredBuffer PositionBuffer { get; }
        DX11IndexBuffer IndexBuffer { get; }

        void Draw(RenderContext context);
    }
}
