/*
 * Registers the Dodecahedron standard geometry node by closing SceneGraphGeometryNode over
 * DodecahedronBuilder and Dodecahedron, and adds no behaviour of its own.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.Graphics.Geometry;
using FeralTic.DX11;


namespace SeldaVik.Nodes.DX11.SceneGraph.Geometry.CPU
{
    [SceneGraphNode(Name = "Dodecahedron", Category = "Geometry", SubCategory = "Standard", SystemName = "flt.dx11.sg.stdgeom.dodecahedron")]
    public class DodecahedronNode : SceneGraphGeometryNode<DodecahedronBuilder,Dodecahedron>
    {

    }

}
