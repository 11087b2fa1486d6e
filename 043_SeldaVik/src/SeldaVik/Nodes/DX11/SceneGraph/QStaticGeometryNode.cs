/*
 * Creates a QuadTesselateGenerator on the container's render device and binds it as the node's
 * IHybridInitializer. It then registers the generator's Properties with the container. Dispose
 * releases nothing, including the generator.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "TesselateQuad", Category = "Generators", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csg.tsquad")]
    public class QStaticGeometryNode : ISceneGraphNodeInstance
    {
        QuadTesselateGenerator generator;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            generator = new QuadTesselateGenerator(container.RenderDevice);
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
