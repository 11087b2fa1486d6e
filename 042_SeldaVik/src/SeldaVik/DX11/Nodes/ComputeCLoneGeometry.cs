/*
 * Builds a GPU copy of a connected compute generator's geometry each time that generator asks for
 * a rebuild, optionally runs a connected modifier on the copy, and exposes the result as this
 * node's own compute geometry. AssignContainer must run first: it creates the buffers and the
 * cloner, registers the handlers and properties, and subscribes to connection changes. The
 * connection handlers keep at most one modifier and one generator, and the generator's event
 * drives all rebuild work, since Update does nothing.
 */
using System;

using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;


using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;


namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNodeAttribute(Name = "Clone",
        Category = "Geometry",
        SubCategory = "Compute",
        SystemName = "flt.dx11.sg.csg.clone")]
    public class ComputeCLoneGeometry : ISceneGraphNodeInstance, IComputeGeometryObject
    {
        ISceneGraphNodeContainer container;

        StructuredGeometry geometry;
        /// <summary>
        /// A property change only marks the geometry invalid; the buffers are re-created at the
        /// start of the next rebuild, not when the change happens.
        /// </summary>
        ComputeGeometryProperties baseproperties = new ComputeGeometryProperties();


        IComputeModifierObject modifier =null;
        IComputeGeometryGenerator generator = null;
        CloneGenerator cloner;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            geometry = new StructuredGeometry(container.RenderDevice);
            cloner = new CloneGenerator(container.RenderDevice);


            this.container.BindInterface<IComputeGeometryObject>(this);
            this.container.AddHandler<IComputeModifierObject>();
            this.container.AddHandler<IComputeGeometryGenerator>();
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            
            this.container.RegisterProperties<ComputeGeometryProperties>(baseproperties);
            // Starts invalid so that the first rebuild initialises the buffers before anything is
            // copied into them.
            invalidate = true;
            baseproperties.PropertyChanged += (object sender, EventArgs args) => invalidate = true;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = (IComputeModifierObject)instance;
            }

            if (instance is IComputeGeometryGenerator)
            {
                generator = (IComputeGeometryGenerator)instance;
                // This subscription is what starts cloning; with no generator connected the node
                // never rebuilds.
                generator.RebuildRequested += RebuildRequested;
            }
        }


        bool invalidate = true;
        private void RebuildRequested(object sender, IComputeGeometryObject e)
        {
            var c = this.container.RenderContext;
            if (invalidate)
            {
                geometry.Initialize(baseproperties);
                invalidate = false;
            }
            if (generator != null)
            {
                container.RenderContext.CleanUpPipelineResources();
                // The source comes from the event argument, while the stored generator field only
                // decides whether cloning happens at all.
                cloner.SetSource(e.Geometry);
                this.geometry.CopyInitial(c,cloner);
                if (modifier != null)
                {
                    // The modifier works on this node's geometry after the vertices are copied and
                    // before the indices are, and gets null for its other two arguments.
                    modifier.Modify(this, null, null);
                }
                this.geometry.CopyIndices(container.RenderContext);
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = null;
            }

            if (instance is IComputeGeometryGenerator)
            {
                generator.RebuildRequested -= RebuildRequested;
                generator = null;
            }
        }
        public void Dispose()
        {
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        public StructuredGeometry Geometry
        {
            get { return geometry; }
        }
    }

}
