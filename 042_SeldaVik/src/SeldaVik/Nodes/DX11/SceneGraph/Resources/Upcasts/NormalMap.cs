/*
 * Adapts whatever resource input the base upcast handler holds into an INormalMapObject. Resource
 * and Update both forward to the handler's interface, returning null or doing nothing when nothing
 * is connected. Bind registers the interface with the container.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources.Upcasts
{
    [SceneGraphNode(Name = "NormalMap", SystemName = "flt.dx11.sg.res.upcastnormal", Category = "Resources", SubCategory = "Upcast")]
    public class NormalMap : BaseUpcastNode, INormalMapObject
    {
        public IDxShaderResource Resource
        {
            // Returns null rather than throwing when nothing is connected.
            get { return handler.Interface == null ? null : handler.Interface.Resource; }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (handler.Interface != null)
            {
                handler.Interface.Update(parent, settings);
            }
        }

        protected override void Bind(ISceneGraphNodeContainer container)
        {
            container.BindInterface<INormalMapObject>(this);
        }
    }
}
