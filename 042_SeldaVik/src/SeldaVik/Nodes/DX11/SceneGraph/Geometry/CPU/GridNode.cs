/*
 * Registers a Grid node under Standard geometry. Building and parameter handling come entirely
 * from the generic geometry base class, typed with Grid.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Geometry.CPU
{
  [SceneGraphNode(Name = "Grid", Category = "Geometry", SubCategory = "Standard", SystemName = "flt.dx11.sg.stdgeom.Grid")]
  public class GridNode : SceneGraphGeometryNode<Grid>
  {
  }
}
