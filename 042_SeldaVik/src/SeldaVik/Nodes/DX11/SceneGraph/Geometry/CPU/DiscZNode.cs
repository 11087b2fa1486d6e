/*
 * Registers the DiscZ standard geometry node by closing SceneGraphGeometryNode over DiscZBuilder
 * and DiscZ, and adds no behaviour of its own.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.Graphics.Geometry;
using FeralTic.DX11;


namespace SeldaVik.Nodes.DX11.SceneGraph.Geometry.CPU
{
    [SceneGraphNode(Name = "DiscZ", Category = "Geometry", SubCategory = "Standard", SystemName = "flt.dx11.sg.stdgeom.discz")]
    public class DiscZNode : SceneGraphGeometryNode<DiscZBuilder,DiscZ>
    {

    }

}
