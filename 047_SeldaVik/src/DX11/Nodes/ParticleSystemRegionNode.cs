/*
 * A scene-graph node that owns a region-based particle system, attaching connected regions and
 * routing connected behaviours and colliders into the system's global collections. AssignContainer
 * must run first: it creates the system and properties, hooks the frame-begin and sink connect and
 * disconnect events, and creates the parameters. Context_OnBeginFrame clears the updated flag, so
 * only the first Update call in a frame steps the simulation. A Reset bang or any property change
 * sets invalidate, which rebuilds the system from the properties before the next step. Consumers
 * read particles through the system's reader context.
 */
using System;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

using EvveTo;
using EvveTo.Particles;
using EvveTo.Rendering;

using SharpDX;
using SharpDX.Mathematics;
using Buffer = SharpDX.Direct3D11.Buffer;
using Effect = SharpDX.Direct3D11.Effect;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "ParticleSystem", Category = "Particles", SubCategory = "Regions", SystemName = "flt.dx11.sg.particles.systemregion")]
    public class ParticleSystemRegionNode : ISceneGraphNodeInstance, IParticleSystemObject
    {
        /// <summary>
        /// Starts true so the first step resets the system with the properties before updating it.
        /// </summary>
        private bool invalidate = true;
        /// <summary>
        /// Per-frame guard, cleared at frame begin and set once a step has run.
        /// </summary>
        private bool updated = false;
        /// <summary>
        /// Forces a zero delta on the first Update, when prevtime is still 0.
        /// </summary>
        private bool first = true;

        private ISceneGraphNodeContainer container;

        private ParticleSystemRegion particles;

        private INodeParameter<bool> reset, resetEmit;
        private INodeParameter<float> dt;

        private EvveTo.Particles.ParticleSystemProperties properties;
        private INodeParameter<bool> emitlast, sysdt;

        /// <summary>
        /// Context time in seconds of the last step, kept as a float.
        /// </summary>
        private float prevtime = 0.0f;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.invalidate = true;

            this.container = container;

            this.container.Context.OnBeginFrame += Context_OnBeginFrame;

            this.particles = new ParticleSystemRegion(container.RenderDevice, EffectManager.Instance);
            this.properties = new EvveTo.Particles.ParticleSystemProperties();

            //Bind system
            this.container.BindInterface<IParticleSystemObject>(this);

            //Container handlers
            this.container.AddHandler<ParticleRegionHandler>(single: true);
            this.container.AddHandler<ParticleSelectionHandler>(single: true);

            this.container.AddHandler<IParticleBehaviourObject>(single: true);
            this.container.AddHandler<IParticleColliderObject>(single: true);

            //SubObjectConnection
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            
            //Parameters Setup
            this.reset = this.container.CreateParameter<bool>("Reset", false).SetBoolBehaviour(BoolBehaviour.Bang);
            this.reset.ValueChanged += (sender, args) => { this.invalidate = true; };

            this.resetEmit      = this.container.CreateParameter<bool>("Reset Emit", false);

            this.dt             = this.container.CreateParameter<float>("Dt", 0.1f);
            this.emitlast       = this.container.CreateParameter<bool>("Emit Last", false);
            this.sysdt          = this.container.CreateParameter<bool>("Sys Dt", false);

            //Properties
            this.container.RegisterProperties<ParticleSystemProperties>(this.properties);
            this.properties.PropertyChanged += (s, a) => { this.invalidate = true; };
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The checks are independent, so an object matching several types is handled in each
            // role.
            if (instance is ParticleRegionHandler)      { this.particles.AttachRegion((ParticleRegionHandler)instance); }
            if (instance is IParticleBehaviourObject)   { this.particles.GlobalBehaviours.RegisterBehaviour((IParticleBehaviourObject)instance); }
            if (instance is IParticleColliderObject)    { this.particles.GlobalColliders.RegisterCollider((IParticleColliderObject)instance); }
            if (instance is ParticleSelectionHandler)   { this.particles.RegisterSelector((ParticleSelectionHandler)instance); }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Disconnection mirrors connection, removing the object from each collection it was
            // added to.
            if (instance is ParticleRegionHandler)      { this.particles.DetachRegion((ParticleRegionHandler)instance); }
            if (instance is IParticleBehaviourObject)   { this.particles.GlobalBehaviours.UnRegisterBehaviour((IParticleBehaviourObject)instance); }
            if (instance is IParticleColliderObject)    { this.particles.GlobalColliders.UnRegisterCollider((IParticleColliderObject)instance); }
            if (instance is ParticleSelectionHandler)   { this.particles.UnregisterSelector((ParticleSelectionHandler)instance); }
        }

        public void Dispose()
        {
            // Guards against Dispose being called before AssignContainer has created the system.
            if (this.particles != null)
            {
                this.particles.Dispose();
            }
        }

        /// <summary>
        /// Exposes the system's reader context rather than the region system object itself.
        /// </summary>
        public EvveTo.Particles.ParticleReaderContext Particles { get { return this.particles.ReaderContext; } }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Time is handled as float seconds here, so delta is already in seconds.
            float cur = (float)this.container.Context.Time.TotalSeconds;
            float delta = cur - this.prevtime;

            if (this.first)
            {
                // Without this, a context time of 30 s on the first call would give a 30 s step,
                // measured from prevtime 0.
                delta = 0;
                first = false;
            }

            if (!this.updated)
            {
                // The reset runs before the update so the step uses a system rebuilt from the
                // current properties.
                if (this.invalidate)
                {
                    this.particles.Reset(this.container.RenderContext, this.properties);
                    this.invalidate = false;
                }

                // A plain bool, not a bang, so the emit count is reset on every step while it
                // stays true.
                if (this.resetEmit.Value) { this.particles.ResetEmitCount(this.container.RenderContext); }

                this.particles.EmitLast = this.emitlast.Value;

                float sdt = this.dt.Value;
                // With Sys Dt on, Dt 0.1 and a 0.02 s frame give a step of 0.002; with it off, Dt
                // is a fixed step per frame.
                if (this.sysdt.Value) { sdt *= delta; }

                this.particles.Update(this.container.RenderContext, sdt);
                // Stored after the update so the next delta spans the time since this step.
                this.prevtime = (float)this.container.Context.Time.TotalSeconds;
                this.updated = true;
            }
        }
    }
}
