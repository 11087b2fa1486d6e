/*
 * A scene-graph node that owns a GPU particle system, feeds it the sub-objects connected to its
 * container and steps it at most once per frame. AssignContainer must run before anything else: it
 * creates the system and its properties, hooks the frame-begin and sink connect and disconnect
 * events, and creates the node parameters. Context_OnBeginFrame clears the updated flag, so only
 * the first Update call in each frame advances the simulation. A Reset bang or any property change
 * sets invalidate, so that step first rebuilds the system from the current properties.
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
    [SceneGraphNode(Name = "ParticleSystem", Category = "Particles", SystemName = "flt.dx11.sg.particles.system")]
    public class ParticleSystemNode : ISceneGraphNodeInstance, IParticleSystemObject
    {
        /// <summary>
        /// Starts true so the very first step resets the system with the properties before updating
        /// it.
        /// </summary>
        private bool invalidate = true;
        /// <summary>
        /// Cleared at each frame begin and set after a step, so repeated Update calls in one frame
        /// do nothing.
        /// </summary>
        private bool updated = false;
        /// <summary>
        /// Makes the first Update use a zero delta, because prevtime still holds its default value
        /// then.
        /// </summary>
        private bool first = true;

        private ISceneGraphNodeContainer container;

        private ParticleSystem particles;

        private INodeParameter<bool> reset, resetEmit;
        private INodeParameter<float> dt;
        private INodeParameter<bool> integrate;

        private EvveTo.Particles.ParticleSystemProperties properties;
        private INodeParameter<bool> emitlast, sysdt;

        /// <summary>
        /// Context time of the last simulation step, used to derive the elapsed time for Sys Dt.
        /// </summary>
        private TimeSpan prevtime;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.invalidate = true;

            this.container = container;

            this.container.Context.OnBeginFrame += Context_OnBeginFrame;

            this.particles = new ParticleSystem(container.RenderDevice, EffectManager.Instance);
            this.properties = new EvveTo.Particles.ParticleSystemProperties();

            //Bind system to container
            this.container.BindInterface<IParticleSystemObject>(this);

            //Add container handlers
            this.container.AddHandler<IParticleEffectObject>(allowmultiple: true);
            // Only one grid hash may be connected, matching the single GridHash slot on the
            // system.
            this.container.AddHandler<IGridHashObject>(allowmultiple: false);
            this.container.AddHandler<ParticleSelectionHandler>(allowmultiple: true);
            
            //SubObjectConnection
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            //Parameters Setup
            this.reset = this.container.CreateParameter<bool>("Reset", false).SetBoolBehaviour(BoolBehaviour.Bang);
            this.reset.ValueChanged += (sender, args) => { this.invalidate = true; };

            this.resetEmit      = this.container.CreateParameter<bool>("Reset Emit", false);
            this.integrate      = this.container.CreateParameter<bool>("Integrate", true);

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
            // The checks are independent, so an object that implements several of these types is
            // registered in every matching role.
            if (instance is IParticleEmitterObject) { this.particles.RegisterEmitter((IParticleEmitterObject)instance); }
            if (instance is IParticleBehaviourObject) { this.particles.RegisterBehaviour((IParticleBehaviourObject)instance); }
            if (instance is IParticleColliderObject) { this.particles.RegisterCollider((IParticleColliderObject)instance); }
            
            // GridHash holds one object, so a newly connected grid hash replaces the current one.
            if (instance is IGridHashObject) { this.particles.GridHash = ((IGridHashObject)instance); }

            if (instance is ParticleSelectionHandler) { this.particles.RegisterSelector((ParticleSelectionHandler)instance); }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleEmitterObject) { this.particles.UnRegisterEmitter((IParticleEmitterObject)instance); }
            if (instance is IParticleBehaviourObject) { this.particles.UnRegisterBehaviour((IParticleBehaviourObject)instance); }
            if (instance is IParticleColliderObject) { this.particles.UnRegisterCollider((IParticleColliderObject)instance); }

            // Disconnecting a grid hash clears the slot without comparing it to the stored object.
            if (instance is IGridHashObject) { this.particles.GridHash = null; }

            if (instance is ParticleSelectionHandler) { this.particles.UnregisterSelector((ParticleSelectionHandler)instance); }
        }

        public void Dispose()
        {
            // Guards against Dispose being called before AssignContainer has created the system.
            if (this.particles != null)
            {
                this.particles.Dispose();
            }
        }

        public EvveTo.Particles.ParticleSystem Particles { get { return this.particles; } }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            TimeSpan cur = this.container.Context.Time;
            TimeSpan delta = cur - this.prevtime;

            if (this.first)
            {
                // Without this, a context time of 12 s on the first call would yield a 12 s jump
                // from the default prevtime.
                delta = new TimeSpan();
                first = false;
            }

            if (!this.updated)
            {
                // The reset must run before the update so the step works on a system rebuilt with
                // the current properties.
                if (this.invalidate)
                {
                    this.particles.Reset(this.container.RenderContext, this.properties);
                    this.invalidate = false;
                }

                // Reset Emit is a plain bool, not a bang, so while it stays true the emit count is
                // reset on every step.
                if (this.resetEmit.Value) { this.particles.ResetEmitCount(this.container.RenderContext); }

                this.particles.EmitLast = this.emitlast.Value;

                float sdt = this.dt.Value;
                // With Sys Dt on, Dt scales the real frame time: Dt 0.1 and a 0.016 s frame give a
                // step of 0.0016; with it off, Dt is used as a fixed step per frame.
                if (this.sysdt.Value) { sdt *= (float)delta.TotalSeconds; }

                this.particles.Update(this.container.RenderContext, sdt, this.integrate.Value);
                // Stored after the update so the next frame's delta covers the time since this
                // step.
                this.prevtime = this.container.Context.Time;
                this.updated = true;
            }
        }
    }
}
