/*
 * Fills its own structured geometry with a copy of another compute geometry object, then lets an
 * optional connected modifier act on the copy. The generator's rebuild event drives the work, and
 * Update is empty. That event carries the source object; the node re-initializes its buffers if
 * properties changed, points the cloner at the source geometry, copies it in, runs the modifier
 * and then copies indices. Property changes only set a flag, which the next rebuild event
 * consumes. Dispose unhooks the generator and releases the cloner and the geometry.
 */
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SharpDX;
using SharpDX.Mathematics;

using SeldaVik.API.Nodes.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Clone", Category = "Geometry", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.clone")]
    public class ComputeCLoneGeometry : ISceneGraphNodeInstance, SceneGraph.IComputeGeometryObject
    {
        #region Node Implementation
        private ISceneGraphNodeContainer container;
        private StructuredGeometry geometry;

        private bool invalidate = true;
        /// <summary>
        /// Registered with the container in AssignContainer; its PropertyChanged event is the only
        /// thing that sets invalidate after setup.
        /// </summary>
        private ComputeGeometryProperties baseproperties = new ComputeGeometryProperties();

        private IComputeModifierObject modifier;
        private IComputeGeometryGenerator generator;
        private CloneGenerator cloner;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.geometry = new StructuredGeometry(container.RenderDevice);
            this.cloner = new CloneGenerator(container.RenderDevice);
            this.container.BindInterface<SceneGraph.IComputeGeometryObject>(this);
            this.container.AddHandler<SceneGraph.IComputeModifierObject>(false);
            this.container.AddHandler<SceneGraph.IComputeGeometryGenerator>(false);
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            this.container.RegisterProperties<ComputeGeometryProperties>(this.baseproperties,null);
            this.invalidate = true;
            // Changing a property does not reallocate anything here; the reallocation is deferred
            // to the next rebuild event.
            this.baseproperties.PropertyChanged += (sender,args) =>
                {
                    this.invalidate = true;
                };
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is SceneGraph.IComputeModifierObject) { this.modifier = (SceneGraph.IComputeModifierObject)instance; }
            if (instance is SceneGraph.IComputeGeometryGenerator) 
            { 
                this.generator = (SceneGraph.IComputeGeometryGenerator)instance;
                this.generator.RebuildRequested += RebuildRequested;
            }
        }

        /// <summary>
        /// The event argument is the object whose geometry gets cloned; it is read only when a
        /// generator is connected.
        /// </summary>
        private void RebuildRequested(object sender, IComputeGeometryObject e)
        {
            var context = container.RenderContext;
            if (this.invalidate)
            {
                // Initialize runs only when properties changed since the last rebuild; otherwise
                // existing buffers are reused for the copy.
                this.geometry.Initialize(this.baseproperties);
                this.invalidate = false;
            }

            if (this.generator != null)
            {
                container.RenderContext.CleanUpPipelineResources();
                this.cloner.SetSource(e.Geometry);
                this.geometry.CopyInitial(context, this.cloner);
                // The modifier is handed this node, so it acts on the freshly copied geometry
                // before indices are copied; the other two arguments are passed as null.
                if (this.modifier != null)
                {
                    this.modifier.Modify(this, null, null);
                }
                // Indices are copied last, after any modifier has run.
                this.geometry.CopyIndices(this.container.RenderContext);
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SceneGraph.IComputeModifierObject) { this.modifier = null; }
            if (instance is SceneGraph.IComputeGeometryGenerator) 
            { 
                // Unhooking stops further rebuild events from this generator reaching the node.
                this.generator.RebuildRequested -= this.RebuildRequested;
                this.generator = null; 
            }
        }

        public void Dispose()
        {
            if (this.generator != null)
            {
                this.generator.RebuildRequested -= this.RebuildRequested;
                this.generator = null;
            }
            if (this.cloner != null)
            {
                this.cloner.Dispose();
                this.cloner = null;
            }
            if (this.geometry != null)
            {
                this.geometry.Dispose();
                this.geometry = null;
            }
        }

        /// <summary>
        /// Empty: all geometry work happens in RebuildRequested.
        /// </summary>
        public void Update(DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
        }

        public StructuredGeometry Geometry
        {
            get { return this.geometry; }
        }
        #endregion
    }
}
