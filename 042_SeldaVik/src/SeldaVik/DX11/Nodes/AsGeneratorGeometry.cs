/*
 * Exposes the node as an IComputeGeometryGenerator and turns modifier notifications into rebuild
 * requests. When a sub-object implementing IComputeModifierObject connects through the container's
 * sink, the node subscribes to its PreModify and PostModify events. Each PostModify is raised
 * again through RebuildRequested with the same geometry argument, so listeners rebuild after the
 * modifier has run. Disconnecting removes both handlers and clears the stored modifier.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using System;
using System.ComponentModel;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Generator", Category = "Geometry", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.asgen")]
    public class AsGeneratorGeometry : ISceneGraphNodeInstance, IComputeGeometryGenerator
    {
        ISceneGraphNodeContainer container;
        StructuredGeometry geometry;
        private IComputeModifierObject modifier;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            geometry = new StructuredGeometry(container.RenderDevice);
            this.container.BindInterface<IComputeGeometryGenerator>(this);

            // Registers a handler for modifier sub-objects; the sink's connection events below are
            // what deliver them to this node.
            this.container.AddHandler<IComputeModifierObject>(false);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = (IComputeModifierObject)instance;
                modifier.PreModify += new EventHandler<IComputeGeometryObject>(modifier_PreModify);
                modifier.PostModify += new EventHandler<IComputeGeometryObject>(modifier_PostModify);
            }

           
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                // Removal uses new delegate instances, which works because delegate removal
                // matches by target and method, not by reference.
                modifier.PreModify -= new EventHandler<IComputeGeometryObject>(modifier_PreModify);
                modifier.PostModify -= new EventHandler<IComputeGeometryObject>(modifier_PostModify);
                modifier = null;
            }

          
        }


        void modifier_PostModify(object sender, IComputeGeometryObject e)
        {
            // Raises only when a subscriber was added through RebuildRequested; the null check
            // avoids invoking an empty event.
            if (bw != null)
                bw(this, e);
        }

        void modifier_PreModify(object sender, IComputeGeometryObject e)
        {
           
        }

        public void Dispose()
        {
        }

        event EventHandler<IComputeGeometryObject> bw;

        /// <summary>
        /// The explicit accessors route subscriptions into the private bw field, which
        /// modifier_PostModify raises.
        /// </summary>
        public event EventHandler<IComputeGeometryObject> RebuildRequested
        {
            add { bw += value; }
            remove { bw -= value; }
        }
    }
}
