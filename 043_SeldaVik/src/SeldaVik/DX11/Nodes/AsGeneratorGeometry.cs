/*
 * Acts as a compute geometry generator node that passes rebuild requests on from an attached
 * modifier. When the container is assigned, the node registers itself as
 * IComputeGeometryGenerator, accepts IComputeModifierObject children and listens for sub-objects
 * connecting and disconnecting. A connected modifier gets its PreModify and PostModify events
 * hooked. Each PostModify is relayed to RebuildRequested listeners with the same geometry object.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graphics.Direct3D11;
using System;
using System.ComponentModel;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(
        Name = "Generator", Category = "Geometry", SubCategory = "Compute", SystemName = AsGeneratorGeometry.SID)]
    public class AsGeneratorGeometry : ISceneGraphNodeInstance, IComputeGeometryGenerator
    {
        public const string SID = "flt.dx11.sg.csg.asgen";
        ISceneGraphNodeContainer container;

        StructuredGeometry geometry;

        IComputeModifierObject modifier;

        /// <summary>
        /// Adds the modifier handler before subscribing to the sink, so connect events can only
        /// deliver children of the accepted kind after it exists.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.geometry = new StructuredGeometry(container.RenderDevice);
            this.container.BindInterface<IComputeGeometryGenerator>(this);
            this.container.AddHandler<IComputeModifierObject>(false);
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = (IComputeModifierObject)instance;
                modifier.PreModify += this.modifier_PreModify;
                modifier.PostModify += this.modifier_PostModify;
            }
        }

        /// <summary>
        /// Removes both handlers from the modifier currently stored in the field, then clears the
        /// field so no later PostModify reaches RebuildRequested.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier.PreModify -= this.modifier_PreModify;
                modifier.PostModify -= this.modifier_PostModify;
                this.modifier = null;
            }
        }

        /// <summary>
        /// Raises RebuildRequested only when it has subscribers, with this node as sender and the
        /// modifier's geometry argument passed through unchanged.
        /// </summary>
        private void modifier_PostModify(object sender, IComputeGeometryObject e)
        {
            if (this.RebuildRequested != null)
            {
                this.RebuildRequested(this, e);
            }
        }

        private void modifier_PreModify(object sender, IComputeGeometryObject e)
        {

        }

        public void Dispose()
        {

        }

        public event EventHandler<IComputeGeometryObject> RebuildRequested;
    }
}
