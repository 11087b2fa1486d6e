/*
 * Builds a structured compute geometry from a connected geometry object and a hybrid initializer,
 * then lets an optional compute modifier change it. Children of three interface kinds are kept in
 * fields when they connect and cleared when they disconnect. Update does its work at most once per
 * frame: OnBeginFrame clears the updated flag, and the first Update after that does the work.
 * Property changes set invalidate, which makes the next Update reinitialize the structured
 * geometry from the base properties before the child geometry is refreshed and copied in.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graphics.Direct3D11;
using System;
using System.ComponentModel;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(
        Name = "ComputeGeom", Category = "Geometry", SubCategory = "Hybrid", SystemName = ComputeHybridGeometryNode.SID)]
    public class ComputeHybridGeometryNode : ISceneGraphNodeInstance, IComputeGeometryObject
    {
        public const string SID = "flt.dx11.sg.csg.systemhybrid";


        ISceneGraphNodeContainer container;

        StructuredGeometry geometry;

        IComputeModifierObject modifier;
        IHybridInitializer generator;

        IGeometryObject geom;

        /// <summary>
        /// Starts true so the first Update initializes the geometry buffers even if no property
        /// ever changes.
        /// </summary>
        private bool invalidate = true;

        ComputeGeometryProperties baseproperties = new ComputeGeometryProperties();

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.geometry = new StructuredGeometry(container.RenderDevice);
            this.container.BindInterface<IComputeGeometryObject>(this);
            this.container.Context.OnBeginFrame += OnBeginFrame;
            this.container.AddHandler<IComputeModifierObject>(false);
            this.container.AddHandler<IHybridInitializer>(false);
            this.container.AddHandler<IGeometryObject>(false);
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            this.container.RegisterProperties(this.baseproperties);

            invalidate = true;

            // A property change only marks the geometry stale, and the reinitialization waits
            // until the next Update.
            this.baseproperties.PropertyChanged += (object sender, EventArgs args) =>
            {
                invalidate = true;
            };
        }

        private void OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {                
                this.modifier = (IComputeModifierObject)instance;                
            }

            if (instance is IHybridInitializer)
            {
                this.generator = (IHybridInitializer)instance;
            }
            if (instance is IGeometryObject)
            {
                this.geom = (IGeometryObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {                
                this.modifier = null;
            }

            if (instance is IHybridInitializer)
            {
                this.generator = null;
            }
            if (instance is IGeometryObject)
            {
                this.geom = null;
            }
        }

        public void Dispose()
        {

        }

        public StructuredGeometry Geometry => this.geometry;

      
        /// <summary>
        /// Reset at every frame start by OnBeginFrame, so repeated Update calls within one frame
        /// return early.
        /// </summary>
        bool updated = false;
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {

            // A null settings returns before updated is set, so a later call in the same frame can
            // still do the work.
            if (settings == null)
            {
                return;
            }

            if (updated)
            {
                return;
            }

            updated = true;
           
            if (invalidate)
            {
                this.geometry.Initialize(baseproperties);
                invalidate = false;
            }

            // With no geometry child nothing is copied, though the reinitialization above has
            // already run for this frame.
            if (this.geom == null)
            {
                return;
            }
            geom.Update(parent, settings);

            // The steps run in this order: the initializer gets the child's geometry, pipeline
            // resources are cleaned up, the hybrid data is copied, the modifier runs through the
            // child processor with this node as target, and the indices are copied last.
            if (generator != null)
            {
                generator.AssignGeometry(geom.Geometry);
                this.container.RenderContext.CleanUpPipelineResources();
                geometry.CopyHybrid(settings.RenderContext, generator);

                this.container.SceneManager.ChildProcessor.ProcessChild(modifier,()=>{ 
                        this.modifier.Modify(this, null, settings);
                });
                geometry.CopyIndices(settings.RenderContext);             
                   
            }         
        }
    }
}
