/*
 * Supplies a point-list geometry for which this node provides no vertex data; its drawer carries
 * only a vertex count, taken from the Count parameter with a default of 32. The geometry and
 * drawer are created once in Initialized. Each Update writes the current count into the drawer and
 * republishes the same geometry object.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using DataChannels = SeldaVik.Common.DataChannels;
using SeldaVik.API;
using SeldaVik.API.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;

namespace VVVV.DX11.Nodes
{
  [SceneGraphNode(Name = "NullPoint", Category = "Geometry", SubCategory = "Standard", SystemName = "flt.dx11.sg.stdgeom.null")]
  public class PointListNullNode : SceneGraphGeometryNode
  {
    INodeParameter<int> vcount;
    DX11NullGeometry nullgeom;
    DX11NullDrawer drawer;

    protected override void Initialized()
    {
      this.vcount = Container.CreateParameter<int>("Count", 32);

      this.nullgeom = new DX11NullGeometry((DxDevice)Container.RenderDevice);
      nullgeom.Topology = SharpDX.Direct3D.PrimitiveTopology.PointList;
      this.drawer = new DX11NullDrawer();
      nullgeom.AssignDrawer(this.drawer);
    }

    protected override void Update()
    {
      // The count is read on every Update, so a changed Count parameter takes effect without
      // rebuilding the geometry.
      this.drawer.VertexCount = this.vcount.Value;
      this.Geometry = nullgeom;
      this.InitialGeometry = this.Geometry;
    }
  }
}
