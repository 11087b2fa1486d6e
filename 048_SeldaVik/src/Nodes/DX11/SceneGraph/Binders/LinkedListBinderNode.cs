/*
 * Exposes a linked-list shader binder for a connected particle system. AssignContainer creates the
 * properties, a binder built on them, and a handler for IParticleSystemObject. Each time the
 * handler raises InvalidateRequest, the binder is re-attached to the handler's current interface.
 * The binder is published as IShaderBinder and the properties are registered with the container.
 */
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Core.DX11;
using EvveTo.Particles;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.Nodes.DX11.SceneGraph.Binders
{
    [SceneGraphNode(Name = "Binder", Category = "LinkedList", SubCategory = "", SystemName = "flt.dx11.sg.binders.linkedlist")]
    public class LinkedListBinderNode : ISceneGraphNodeInstance
    {
        LinkedListBinder binder;
        LinkedListBinderProperties props;
        GenericHandler<IParticleSystemObject>
           handler;

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            props = new LinkedListBinderProperties();
            binder = new LinkedListBinder(props);
            handler = new GenericHandler<IParticleSystemObject>(container, null);
            // The binder follows the connected particle system; it is attached only when the
            // handler raises an invalidation.
            handler.InvalidateRequest += (s, e) =>
            {
                binder.Attach(handler.Interface);
            };

            container.BindInterface<IShaderBinder>(binder);
            container.RegisterProperties<LinkedListBinderProperties>(props);
        }
        public void Dispose()
        {

        }
    }
}
