/*
 * Two nodes re-expose a connected object as IVelocityYObject or IVelocityXYObject. Each binds
 * itself as that interface and forwards Resource and Update to handler.Interface from
 * BaseUpcastNode. While nothing is connected, Resource is null and Update does nothing. The two
 * classes differ only in the interface they expose.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources.Upcasts
{
    [SceneGraphNodeAttribute(Name= "AsVelocityY",Category = "Resources",SubCategory = "Upcast",SystemName = "flt.dx11.sg.res.upcastvely")]
    public class VelocityYUpcastNode : BaseUpcastNode<IVelocityYObject>,IVelocityYObject
    {
        /// <summary>
        /// Null while no object is connected.
        /// </summary>
        public IDxShaderResource Resource
        {
            get { return handler.Interface != null ? handler.Interface.Resource : null; }
        }

        /// <summary>
        /// Passes parent and settings through unchanged, and skips the call when no object is
        /// connected.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (handler.Interface != null)
                handler.Interface.Update(parent,settings);    
        }

        /// <summary>
        /// Registers this node as the container's IVelocityYObject.
        /// </summary>
        protected override void Bind(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IVelocityYObject>(this);
        }
    }
    [SceneGraphNodeAttribute(Name = "AsVelocityXY", Category = "Resources", SubCategory = "Upcast", SystemName = "flt.dx11.sg.res.upcastvelxy")]
    public class VelocityXYUpcastNode : BaseUpcastNode<IVelocityXYObject>, IVelocityXYObject
    {
        public IDxShaderResource Resource
        {
            get { return handler.Interface != null ? handler.Interface.Resource : null; }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (handler.Interface != null)
                handler.Interface.Update(parent, settings);
        }

        /// <summary>
        /// Registers this node as the container's IVelocityXYObject.
        /// </summary>
        protected override void Bind(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IVelocityXYObject>(this);
        }
    }
}
