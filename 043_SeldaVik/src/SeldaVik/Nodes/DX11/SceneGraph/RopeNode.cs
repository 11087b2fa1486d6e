/*
 * Creates a StaticTesselateGenerator on the render device, binds it as IHybridInitializer and
 * registers its Properties. Apart from its Rope registration, it matches TStaticGeometryNode, and
 * Dispose releases nothing.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "Rope", Category = "Generators", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csg.ropehybrid")]
    public class RopeNode : ISceneGraphNodeInstance
    {
        StaticTesselateGenerator generator;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            generator = new StaticTesselateGenerator(container.RenderDevice);
            container.BindInterface<IHybridInitializer>(generator);

            container.RegisterProperties(generator.Properties);
        }

        public void Dispose()
        {

        }
    }
}
