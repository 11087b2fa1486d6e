/*
 * Builds a GPU structured geometry by letting a connected compute generator fill it, then passing
 * the result to a connected modifier. The node owns one StructuredGeometry, created when the
 * container is assigned, and exposes it through the IComputeGeometryObject binding. Sink connect
 * and disconnect events set and clear the generator and modifier references. A begin-frame handler
 * clears the per-frame flag, so only the first Update call in a frame does any work. Changes to
 * the registered properties mark the geometry for reinitialisation on the next Update.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11.Resources;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name="ComputeGeom",Category="Geometry",SubCategory="GPU",SystemName="flt.dx11.sg.csg.systemgpu")]
    public class ComputeGPUGeometryNode : ISceneGraphNodeInstance, IComputeGeometryObject
    {
        private ISceneGraphNodeContainer container;
        private StructuredGeometry geometry;

        private IComputeModifierObject modifier;
        private IComputeGenerator generator;

        /// <summary>
        /// Starts true so that the first Update initialises the geometry from the base properties;
        /// any property change sets it again.
        /// </summary>
        private bool invalidate = true;
        private bool rebuild = false;

        private ComputeGeometryProperties baseproperties = new ComputeGeometryProperties();

        /// <summary>
        /// Guards Update so that it runs at most once between two begin-frame events.
        /// </summary>
        private bool updated = false;

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.geometry = new StructuredGeometry(container.RenderDevice);
            this.container.BindInterface<IComputeGeometryObject>(this);

            this.container.Context.OnBeginFrame += this.OnBeginFrame;

            this.container.AddHandler<IComputeModifierObject>(false);
            this.container.AddHandler<IComputeGenerator>(false);
           
           
            this.container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;

            container.RegisterProperties(this.baseproperties);

            this.invalidate = true;
            // A property change only sets a flag here; the reinitialisation waits for the next
            // Update.
            baseproperties.PropertyChanged += (sender, args) => this.invalidate = true;
        }

        private void OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }
        private void Sink_SubObjectConnected(object instance)
        {
           // Only the latest modifier and generator are kept, so a second connection of the same
           // kind replaces the first.
           if (instance is IComputeModifierObject) { this.modifier = (IComputeModifierObject)instance; ; }
           if (instance is IComputeGenerator) { this.generator = (IComputeGenerator)instance; }
        }
        private void RebuildRequested(object sender, EventArgs e)
        {
            this.rebuild = true;
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeModifierObject) { this.modifier = null; }
            if (instance is IComputeGenerator) { this.generator = null; }
        }
        public void Dispose()
        {
           
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (settings == null) { return; }
            if (this.updated) { return; }
            this.updated = true;

            // The generator updates its own inputs first, so Generate below reads the current
            // frame's state.
            if (this.generator != null)
            {
                this.generator.Update(parent, settings);
            }

            // The geometry is reinitialised before generating, so the generator writes into
            // buffers set up from the current properties.
            if (this.invalidate)
            {
                this.geometry.Initialize(baseproperties);
                this.invalidate = false;
                this.rebuild = true;
            }

            if (this.generator != null)
            {
                this.container.RenderContext.CleanUpPipelineResources();
                bool gen = this.generator.Generate(geometry);
                // The modifier and the index copy run only when the generator reports that it
                // wrote geometry; a generator with an unconnected input returns false.
                if (gen)
                {
                    // The modifier runs through the scene manager's child processor, and the
                    // indices are copied only after it returns.
                    container.SceneManager.ChildProcessor.ProcessChild(modifier, () => modifier.Modify(this, null, settings), true);
                    this.geometry.CopyIndices(settings.RenderContext);
                }
            }

        }
        public StructuredGeometry Geometry
        {
            get { return this.geometry; }
        }
    }
}
