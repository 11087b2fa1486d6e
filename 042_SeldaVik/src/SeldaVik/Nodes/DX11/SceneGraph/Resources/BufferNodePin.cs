/*
 * Exposes a structured buffer supplied through a node parameter as this node's shader resource, so
 * other scene graph nodes can consume it through IResourceObject. AssignContainer registers the
 * interface and creates the "Buffer" parameter with a null default. Update and Dispose do nothing,
 * since the node creates no GPU object of its own.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    /// <summary>
    /// Simple node that receives a structured buffer
    /// </summary>
    [SceneGraphNode(
        Name = "DynamicBuffer",
        Category = "Resources",
        SubCategory = "",
        SystemName = "flt.dx11.sg.res.Dyanmicbuffer")]
    public class BufferNodePin : ISceneGraphNodeInstance, IResourceObject
    {
        private INodeParameter<DX11StructuredBuffer> buffer;
        private ISceneGraphNodeContainer container;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IResourceObject>(this);
            this.buffer = container.CreateParameter<DX11StructuredBuffer>("Buffer", null);
        }

        public void Dispose()
        {
        }

        public IDxShaderResource Resource
        {
            // Reads the parameter on every access, so it yields whatever buffer is currently
            // assigned, or null when none is. AssignContainer must have run first, because the
            // parameter is created there.
            get
            {
                if (this.buffer.Value == null)
                    return null;

                return buffer.Value;
            }
        }
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {

        }
    }
}
