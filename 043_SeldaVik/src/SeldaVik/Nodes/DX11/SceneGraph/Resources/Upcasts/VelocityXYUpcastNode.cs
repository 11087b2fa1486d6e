/*
 * Upcast node that presents whatever object its inherited handler holds as an IVelocityXYObject.
 * Resource and Update both pass through to handler.Interface, returning null or doing nothing
 * while nothing is connected. Bind registers the node under the velocity-XY interface.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources.Upcasts
{
    [SceneGraphNode(Name = "AsVelocityXY", Category = "Resources", SubCategory = "Upcast", SystemName = "flt.dx11.sg.res.upcastvelxy")]
    public class VelocityXYUpcastNode : BaseUpcastNode, IVelocityXYObject, IResourceObject
    {
        public FeralTic.DX11.IDxShaderResource Resource
        {
            get
            {
                if (handler.Interface == null)
                    return null;
                return handler.Interface.Resource;
            }
        }

        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (handler.Interface != null)
                handler.Interface.Update(parent, settings);
        }

        protected override void Bind(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IVelocityXYObject>(this);
        }
    }
}
