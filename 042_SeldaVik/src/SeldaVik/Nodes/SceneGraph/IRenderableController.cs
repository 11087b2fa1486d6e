/*
 * Controller that renders a source object with scene-graph settings and reports whether it
 * provides geometry.
 */
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.SceneGraph
{
    public interface IRenderableController : IController
    {
        bool ProvidesGeometry { get; }

        void Render(IRenderableObject source,
                    SceneGraphSettings settings);
    }
}
