/*
 * Holds a StructuredGeometry, fills it once per frame from a connected IGeometryGenerator, and
 * lets a connected IComputeModifierObject modify it. OnBeginFrame clears the updated flag, so
 * repeated Update calls in one frame do nothing after the first. Two flags order the work.
 * invalidate, set at the start and on any property change, reinitializes the geometry from
 * ComputeGeometryProperties and forces a rebuild. rebuild, set when a generator connects or asks
 * for it, resets the CPU initializer from the generator. With a generator present, each frame
 * copies the initial data in, runs the modifier, then copies the indices.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using System;
using System.ComponentModel;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "ComputeGeom", Category = "Geometry", SubCategory = "CPU", SystemName = "flt.dx11.sg.csg.system")]
    public class ComputeGeometry : ISceneGraphNodeInstance, IComputeGeometryObject
    {
        ISceneGraphNodeContainer container;
        StructuredGeometry geometry;

        private IComputeModifierObject modifier;
        private IGeometryGenerator generator;
        private CPUGenerator initializer;

        /// <summary>
        /// Starts true so the first Update initializes the geometry before anything is copied into
        /// it.
        /// </summary>
        private bool invalidate = true;
        private bool rebuild = false;

        private bool updated = false;
        ComputeGeometryProperties baseproperties = new ComputeGeometryProperties();

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            geometry = new StructuredGeometry(container.RenderDevice);
            initializer = new CPUGenerator(container.RenderDevice);

            this.container.BindInterface<IComputeGeometryObject>(this);
            this.container.Context.OnBeginFrame += OnBeginFrame;
            this.container.AddHandler<IComputeModifierObject>(false);
            this.container.AddHandler<IGeometryGenerator>(false);

            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.container.RegisterProperties<ComputeGeometryProperties>(baseproperties, null, null);
            invalidate = true;
            baseproperties.PropertyChanged += (sender,args) =>
            {
                invalidate = true;
            };
        }

        private void OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }


        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = (IComputeModifierObject)instance;
            }

            if (instance is IGeometryGenerator)
            {
                generator = (IGeometryGenerator)instance;
                generator.RebuildRequested += RebuildRequested;
                rebuild = true;
            }
        }

        /// <summary>
        /// Only sets the flag; the reset itself happens in the next Update.
        /// </summary>
        void RebuildRequested(object sender, EventArgs e)
        {
            rebuild = true;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = null;
            }

            if (instance is IGeometryGenerator)
            {
                generator.RebuildRequested -= RebuildRequested;
                generator = null;
            }
        }

        public void Dispose()
        {
        }

        public void Update(IRenderObject parent,SceneGraphSettings settings)
        {


            // Returns before the frame is marked as updated, so a later call with settings in the
            // same frame still runs.
            if (settings == null)
                return;

            if (updated)
            {
                return;
            }
            updated = true;


            if(generator!=null)
                generator.Update(parent,settings);

            if (invalidate)
            {
                geometry.Initialize(baseproperties);
                invalidate = false;
                // A reinitialized geometry needs its initial data supplied again, so the
                // initializer is reset in this same call. For example, a property change in frame
                // N reinitializes the geometry and resets the initializer both in frame N.
                rebuild = true;
            }

            // Without a generator the rebuild request stays pending until one connects.
            if (rebuild&&generator!=null)
            {
                initializer.Reset(settings.RenderContext, generator);
                rebuild = false;
            }

            if (generator != null)
            {
                container.RenderContext.CleanUpPipelineResources();

                geometry.CopyInitial(settings.RenderContext, initializer);

                // The modifier runs between CopyInitial and CopyIndices, so it works on freshly
                // copied initial data each frame.
                container.SceneManager.ChildProcessor.ProcessChild<IComputeModifierObject>(modifier, ()=>modifier.Modify(this, null, settings),true);

                geometry.CopyIndices(settings.RenderContext);
            }

            
        }

        public StructuredGeometry Geometry
        {
            get { return geometry; }
        }
    }
}
