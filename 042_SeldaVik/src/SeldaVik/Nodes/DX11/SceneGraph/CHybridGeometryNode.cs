/*
 * Creates a GeometryGenerator for the container's render device when the container is assigned,
 * and binds it there under the IHybridInitializer interface. Unlike the tesselate nodes it
 * registers no properties with the container, and its Dispose does nothing.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using DataChannels = SeldaVik.Common.DataChannels;
using SeldaVik.Core.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;
using SeldaVik.API.DX11;
using SeldaVik.API;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
  [SceneGraphNode(Name = "SingleGeom", Category = "Generators", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csg.singlegeom")]
  public class CHybridGeometryNode : ISceneGraphNodeInstance
  {
    SeldaVik.Core.DX11.Rendering.GeometryGenerator generator;

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
      this.generator = new SeldaVik.Core.DX11.Rendering.GeometryGenerator(container.RenderDevice);
      // The generator must exist before binding, since the container receives this instance.
      container.BindInterface<SeldaVik.Core.DX11.Rendering.IHybridInitializer>(this.generator);

    }

    public void Dispose()
    {


    }
  }
}
