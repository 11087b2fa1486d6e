/*
 * Creates a StaticTesselateGenerator on the container's render device, binds it as the node's
 * IHybridInitializer and registers the generator's Properties with the container. Dispose releases
 * nothing, including the generator.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "TesselateStatic", Category = "Generators", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csg.tsgeom")]
    public class TStaticGeometryNode : ISceneGraphNodeInstance
    {
        StaticTesselateGenerator generator;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            generator = new StaticTesselateGenerator(container.RenderDevice);
            container.BindInterface<IHybridInitializer>(generator);

            //PROPERTIES BEGIN
            container.RegisterProperties(generator.Properties);
            //PROPERTIES END
        }

        public void Dispose()
        {
        }
    }
}
