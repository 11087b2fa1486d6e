/*
 * Creates a GeometryGenerator on the container's render device and binds it as the node's
 * IHybridInitializer. Unlike the tesselate nodes, it registers no generator properties, and
 * Dispose releases nothing.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "SingleGeom", Category = "Generators", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csg.singlegeom")]
    public class CHybridGeometryNode : ISceneGraphNodeInstance
    {
        GeometryGenerator generator;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            generator = new GeometryGenerator(container.RenderDevice);
            container.BindInterface<IHybridInitializer>(generator);
        }
     

        public void Dispose()
        {
            
        }
    }
}
