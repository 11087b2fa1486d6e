/*
 * Re-exposes a resource connected to a node under a more specific interface; here that interface
 * is IVelocityXObject. BaseUpcastNode creates the handler for the connected IResourceObject and
 * then asks the subclass to bind its own interface. VelocityXUpcastNode forwards both Resource and
 * Update to whatever resource is connected.
 */
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SeldaVik.Core.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources.Upcasts
{
    public abstract class BaseUpcastNode : ISceneGraphNodeInstance
    {
        protected GenericHandler<IResourceObject> handler;

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            // The handler is created before Bind runs, so subclasses can rely on it already
            // existing.
            handler = new GenericHandler<IResourceObject>(container);
            //Bind Input Resources
            this.Bind(container);
        }

        public void Dispose()
        {

        }
        protected abstract void Bind(ISceneGraphNodeContainer container);

        #endregion
    }

    [SceneGraphNode(Name="AsVelocityX", SystemName="flt.dx11.sg.res.upcastvelx", Category="Resources", SubCategory="Upcast")]
    public class VelocityXUpcastNode : BaseUpcastNode, IVelocityXObject
    {
        #region IResourceObject Members

        public IDxShaderResource Resource
        {
            // Returns null while nothing is connected; once a resource is connected, it returns
            // that resource's current Resource value.
            get { return (handler.Interface != null) ? handler.Interface.Resource : null; }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (handler.Interface != null)
            {
                handler.Interface.Update(parent, settings);
            }
        }

        #endregion

        #region IVelocityXObject Members

        protected override void Bind(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IVelocityXObject>(this);
        }




        #endregion
    }

}
