/*
 * Exposes a shader binder that passes connected rope geometry to shaders, with the binder's
 * settings shown as editable properties. AssignContainer builds the properties, the binder over
 * them and a handler for the rope input, then binds the binder as the node's IShaderBinder.
 */
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SharpDX.Direct3D11;
using SeldaVik.API.DX11;
using SeldaVik.Common.Maths;
using SharpDX;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Binders
{
    [SceneGraphNode(Name = "Binder", Category = "Ropes", SubCategory = "", SystemName = "flt.dx11.sg.binders.ropes")]
    public class RopeBinderNode : ISceneGraphNodeInstance
    {
        RopeBinder binder;
        RopeBinderProperties props;
        GenericHandler<IRopeGeometryObject> ropes;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            props = new RopeBinderProperties();
            binder = new RopeBinder(props);
            ropes = new GenericHandler<IRopeGeometryObject>(container, null);
            // On each invalidation request the binder is handed the handler's current interface,
            // so it tracks whatever rope geometry is connected at that moment.
            ropes.InvalidateRequest += (s, e) => binder.AttachRopes(ropes.Interface);

            container.BindInterface<IShaderBinder>(binder);
            container.RegisterProperties<RopeBinderProperties>(props);
        }

        public void Dispose()
        {
        }
    }
}
