/*
 * Scene-graph node that combines several shader binders into one controller. A handler collects
 * the connected IShaderBinder inputs, AggregateBinderController wraps that handler, and the
 * container exposes the controller as an IRenderableControllerObject. Dispose releases nothing.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Nodes.DX11.SceneGraph.Binders
{
    [SceneGraphNode(Name = "Binder", Category = "Aggregate", SubCategory = "", SystemName = "flt.dx11.sg.binders.agg")]
    public class AggregateBinderNode : ISceneGraphNodeInstance
    {
        AggregateBinderController binder;
        MultipleGenericHandler<IShaderBinder> handler;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            handler = new MultipleGenericHandler<IShaderBinder>(container);
            binder = new AggregateBinderController(handler);
            container.BindInterface<IRenderableControllerObject>(binder);
        }

        public void Dispose()
        {
            
        }
    }
}
