/*
 * Exposes a shader binder that passes a connected resource object to shaders, with the binder's
 * settings shown as editable properties. AssignContainer builds the properties, the binder over
 * them and a handler for the resource input, then binds the binder as the node's IShaderBinder.
 */
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SharpDX.Direct3D11;
using SeldaVik.API.DX11;
using SeldaVik.Common.Maths;
using SharpDX;
using SeldaVik.Core.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Binders
{
    [SceneGraphNode(Name = "Binder", Category = "Resource", SubCategory = "", SystemName = "flt.dx11.sg.binders.resource")]
    public class ResourceBinderNode : ISceneGraphNodeInstance
    {
        ResourceBinder binder;
        ResourceBinderProperties props;
        GenericHandler<IResourceObject> ropes;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            props = new ResourceBinderProperties();
            binder = new ResourceBinder(props);
            ropes = new GenericHandler<IResourceObject>(container, null);
            // On each invalidation request the binder is handed the handler's current interface,
            // so it tracks whatever is connected at that moment.
            ropes.InvalidateRequest += (s, e) => binder.AttachResource(ropes.Interface);

            container.BindInterface<IShaderBinder>(binder);
            container.RegisterProperties<ResourceBinderProperties>(props);
        }

        public void Dispose()
        {
        }
    }
}
