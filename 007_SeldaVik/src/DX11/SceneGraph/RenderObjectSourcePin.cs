/*
 * Declares a data source pin specialised to IRenderObject values that adds no members of its own.
 */
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public class RenderObjectSourcePin : GenericDataSourcePin<IRenderObject>
    {

    }
}
