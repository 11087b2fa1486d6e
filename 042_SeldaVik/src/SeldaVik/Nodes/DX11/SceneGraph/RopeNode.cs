/*
 * Creates a StaticTesselateGenerator on the container's render device when the container is
 * assigned. It binds the generator under the IHybridInitializer interface and registers its Prop
 * properties with the container. Construction must come first, because both later calls take the
 * generator. This is the same setup as the TesselateStatic node under another node name.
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
  [SceneGraphNode(Name = "Rope", Category = "Generators", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csg.ropehybrid")]
  public class RopeNode : ISceneGraphNodeInstance
  {
    SeldaVik.Core.DX11.Rendering.StaticTesselateGenerator generator;

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
      this.generator = new SeldaVik.Core.DX11.Rendering.StaticTesselateGenerator(container.RenderDevice);
      container.BindInterface<SeldaVik.Core.DX11.Rendering.IHybridInitializer>(this.generator);
      container.RegisterProperties<SeldaVik.Core.DX11.Rendering.StaticTesselateGenerator.Prop>(this.generator.Properties);

    }

    public void Dispose()
    {


    }
  }
}
