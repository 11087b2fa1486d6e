/*
 * Scene-graph node that exposes a StructuredGeometry through IComputeGeometryObject and refills it
 * from connected children once per frame. AssignContainer creates the geometry and registers
 * handlers for one modifier, one hybrid initializer and one geometry object. It also flags the
 * geometry for initialization, and every property change sets that same flag. Update runs at most
 * once between OnBeginFrame events. It re-initializes the geometry when flagged and updates the
 * child geometry; when an initializer is connected, it copies hybrid data, runs the modifier and
 * then copies indices.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "ComputeGeom", Category = "Geometry", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.csg.systemhybrid")]
    public class ComputeHybridGeometryNode : ISceneGraphNodeInstance, IComputeGeometryObject
    {
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Starts true so the first Update initializes the geometry from baseproperties before
        /// anything is copied into it.
        /// </summary>
        private Boolean invalidate = true;
        private Boolean rebuild = false;

        private StructuredGeometry geometry;

        private ComputeGeometryProperties baseproperties = new ComputeGeometryProperties();

        private IComputeModifierObject modifier;

        private IHybridInitializer generator;

        private IGeometryObject geom;
        /// <summary>
        /// OnBeginFrame clears this and Update sets it, so a second Update in the same frame
        /// returns at once.
        /// </summary>
        private Boolean updated = false;
        

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            // The geometry exists only from here on, so Geometry returns null until the container
            // is assigned.
            this.geometry = new StructuredGeometry(this.container.RenderDevice);


            this.container.BindInterface<IComputeGeometryObject>(this);
            this.container.Context.OnBeginFrame += OnBeginFrame;

            this.container.AddHandler<IComputeModifierObject>(false);
            this.container.AddHandler<IHybridInitializer>(false);
            this.container.AddHandler<IGeometryObject>(false);

            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            
            this.container.RegisterProperties<ComputeGeometryProperties>(this.baseproperties, null, null);

            this.invalidate = true;
            // Any property change only raises the flag; the re-initialization itself waits for the
            // next Update.
            this.baseproperties.PropertyChanged += (sender, args) => invalidate = true;
            
        }

        void OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        void Sink_SubObjectConnected(object instance)
        {
            // Each connection replaces the stored reference for its interface, and an instance
            // implementing several of these interfaces fills several slots.
            if (instance is IComputeModifierObject) modifier = instance as IComputeModifierObject;

            if (instance is IHybridInitializer) generator = instance as IHybridInitializer;

            if (instance is IGeometryObject) geom = instance as IGeometryObject;
           
                
        }

        private void RebuildRequested(object sender, EventArgs e)
        {
            this.rebuild = true;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Slots are cleared by interface type alone, without comparing the disconnected
            // instance with the stored one.
            if (instance is IComputeModifierObject) this.modifier = null;
            if (instance is IHybridInitializer) this.generator = null;
            if (instance is IGeometryObject) this.geom = null;
        }


        public void Dispose()
        {

        }

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (settings == null) return;
            // The flag is set before any work, so a return further down still counts as this
            // frame's pass.
            if (this.updated) return;
            this.updated = true;

            if (invalidate)
            {
                this.geometry.Initialize(this.baseproperties);
                this.invalidate = false;
                this.rebuild = true;
            }

            if (geom != null)
            {
                // The child geometry is updated first so that its InitialGeometry is current when
                // the initializer receives it below.
                geom.Update(parent, settings);   
            }
            else { return; }

            // Without an initializer, the pass ends after the child update and the geometry keeps
            // whatever it last held.
            if (generator != null)
            {
                // Order matters here: the initializer gets the child's initial data, CopyHybrid
                // reads it, the modifier works on the copied data, and indices are copied last.
                generator.AssignGeometry(geom.InitialGeometry);
                this.container.RenderContext.CleanUpPipelineResources();

                this.geometry.CopyHybrid(settings.RenderContext, generator);

                this.container.SceneManager.ChildProcessor.ProcessChild(this.modifier, () => this.modifier.Modify(this, null, settings),true);

                this.geometry.CopyIndices(settings.RenderContext);
            }

            
        }

        public StructuredGeometry Geometry
        {
            get { return this.geometry; }
        }
    }
}
