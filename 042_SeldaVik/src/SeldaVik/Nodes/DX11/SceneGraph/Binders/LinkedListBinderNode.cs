/*
 * Scene-graph node that exposes a LinkedListBinder as an IShaderBinder. The binder reads its
 * settings from a LinkedListBinderProperties object, which is also registered with the container.
 * A handler follows the connected particle-system input, and each time it raises InvalidateRequest
 * the binder is attached again to the handler's current interface.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Collections.Generic;

namespace SeldaVik.Nodes.DX11.SceneGraph.Binders
{
    [SceneGraphNode(Name = "Binder", Category = "LinkedList", SubCategory = "", SystemName = "flt.dx11.sg.binders.linkedlist")]
    public class LinkedListBinderNode : ISceneGraphNodeInstance
    {
        private LinkedListBinder binder;
        private LinkedListBinderProperties props;
        private GenericHandler<SeldaVik.DX11.SceneGraph.IParticleSystemObject> handler;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            props = new LinkedListBinderProperties();
            binder = new LinkedListBinder(props);
            handler = new GenericHandler<SeldaVik.DX11.SceneGraph.IParticleSystemObject>(container);
            handler.InvalidateRequest += (s, e) => binder.Attach(handler.Interface);
            container.BindInterface<IShaderBinder>(binder);
            container.RegisterProperties<LinkedListBinderProperties>(props);
        }



        public void Dispose()
        {
            
        }
    }
}
