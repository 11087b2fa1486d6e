/*
 * Registers a Cylinder node under Standard geometry. All building and parameters come from the
 * generic geometry base class, typed with Cylinder.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.API.Graph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Geometry.CPU
{
  [SceneGraphNode(Name = "Cylinder", Category = "Geometry", SubCategory = "Standard", SystemName = "flt.dx11.sg.stdgeom.Cylinder")]
  public class CylinderNode : SceneGraphGeometryNode<Cylinder>
  {
  }
}
