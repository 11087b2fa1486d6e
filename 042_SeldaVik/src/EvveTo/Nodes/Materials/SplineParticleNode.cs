/*
 * Turns a connected particle system into splines, one per particle, using a queued spline
 * generator. Update runs at most once per frame. It updates the particle system and resizes the
 * generator whenever the spline count differs from the particle count. It then appends the
 * particle positions, or positions together with ages when the particle properties enable age.
 * Until particles connect, the generator keeps a starting size of 8192 splines.
 */
using EvveTo.Particles;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX;

using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Rendering.Splines;


namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "AsSpline", SystemName = "flt.dx11.sg.spl.asspline", Category = "Particles", SubCategory = "")]
    public class SplineParticleNode : ISceneGraphNodeInstance, ISplineGeometryObject
    {

        /// <summary>
        /// Source of positions and ages. It is null while no particle system is connected.
        /// </summary>
        IParticleSystemObject particles;

        INodeParameter<int> ctrlpts;
        INodeParameter<int> vps;

        QueuedSplineGenerator splines;


        #region container_events

        private ISceneGraphNodeContainer Container
        {
            get;
            set;
        }

        private RenderContext RenderContext
        {
            get;
            set;
        }


        public void AssignContainer(ISceneGraphNodeContainer container)
        {

            this.Container = container;
            // Lets Context_OnBeginFrame clear the updated flag at the start of each frame.
            this.Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            this.RenderContext = container.RenderContext;

            this.Container.BindInterface<ISplineGeometryObject>(this);
            this.Container.AddHandler<IParticleSystemObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.ctrlpts = this.Container.CreateParameter<int>("Control Points", 8);
            this.ctrlpts.ValueChanged += new EventHandler(splinecount_ValueChanged);

            this.vps = this.Container.CreateParameter<int>("Vertex Per Spline", 4);


            this.splines = new QueuedSplineGenerator(container.RenderDevice);
            // 8192 is only a starting spline count. Update replaces it with the particle count
            // once particles are present.
            this.splines.SetResolution(this.ctrlpts.Value, 8192);
        }



        /// <summary>
        /// True once Update has run in the current frame.
        /// </summary>
        private bool updated = false;
        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        void useradius_ValueChanged(object sender, EventArgs e)
        {
            this.splinecount_ValueChanged(sender, e);
        }

        void splinecount_ValueChanged(object sender, EventArgs e)
        {
            // A control point change resets the count to 8192. The next Update with particles sees
            // the mismatch and resizes back to the particle count.
            this.splines.SetResolution(this.ctrlpts.Value, 8192);
        }
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.particles = instance as IParticleSystemObject;                
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.particles = null;
            }
        }


        #endregion container_events



        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.updated) return;


            // Copied on every frame because the vertex parameter has no change handler.
            this.splines.VertexCountPerSpline = this.vps.Value;

            // With no particles connected, nothing is appended, but the frame is still marked as
            // updated.
            if (this.particles != null)
            {
                // The particle system is updated before its count and buffers are read.
                this.particles.Update(parent, settings);

                // Keeps one spline per particle. For example, 500 particles against 8192 splines
                // triggers a resize to 500.
                if (this.splines.SplineCount != this.particles.Particles.ReaderContext.ParticleCount)
                {
                    this.splines.SetResolution(this.ctrlpts.Value, this.particles.Particles.ReaderContext.ParticleCount);
                }

                // Ages are appended only when the particle system tracks them.
                if (this.particles.Particles.Properties.EnableAge)
                {
                    this.splines.AppendCustomAge(this.RenderContext, this.particles.Particles.ParticleData.GetBuffer(ParticleAttribute.Position), this.particles.Particles.ParticleData.GetBuffer(ParticleAttribute.Age));
                }
                else
                {
                    this.splines.AppendCustom(this.RenderContext, this.particles.Particles.ParticleData.GetBuffer(ParticleAttribute.Position));
                }                
            }
            this.updated = true;
        }

        public ISplineGenerator Splines
        {
            get { return this.splines; }
        }

        /// <summary>
        /// Unhooks the frame, sink and control point handlers and disposes the generator. Each step
        /// is null-checked, so Dispose also works when AssignContainer never ran, and a second call
        /// skips the generator.
        /// </summary>
        public void Dispose()
        {
            if (this.Container != null)
            {
                this.Container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
                this.Container.Sink.SubObjectConnected -= new SubObjectConnectionDelegate(Sink_SubObjectConnected);
                this.Container.Sink.SubObjectDisconnected -= new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            }
            if (this.ctrlpts != null)
            {
                this.ctrlpts.ValueChanged -= new EventHandler(splinecount_ValueChanged);
            }
            if (this.splines != null)
            {
                this.splines.Dispose();
                this.splines = null;
            }
        }
    }
}
