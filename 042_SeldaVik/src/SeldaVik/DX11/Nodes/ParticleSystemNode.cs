/*
 * Wraps a ParticleSystem as a scene-graph node that gathers emitters, behaviours, colliders and a
 * grid hash from connected sub-objects and steps the simulation at most once per frame.
 * AssignContainer creates the system, binds the node as IParticleSystemObject, registers handlers
 * and parameters, and hooks frame-start and sink events. Context_OnBeginFrame clears the updated
 * flag, and Update, which may be called several times in a frame, steps only on the first call
 * after that. The invalidate flag, set at start, by the Reset impulse and by any property change,
 * makes the next stepping Update reset the system with the current properties first.
 */
namespace SeldaVik.DX11.Nodes
{
    using System;

    using SharpDX;
    using SharpDX.Direct3D11;    

    using EvveTo;
    using EvveTo.Modules.Particles;
    using EvveTo.Particles;

    using FeralTic.DX11;
    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.DX11.SceneGraph;
    using SeldaVik.DX11.Interfaces;

    [SceneGraphNode(Name = "ParticleSystem", Category = "Particles", SystemName = "flt.dx11.sg.particles.system")]
    public class ParticleSystemNode : ISceneGraphNodeInstance, IParticleSystemObject
    {
        ISceneGraphNodeContainer container;
        ParticleSystem particles;
        /// <summary>
        /// Starts true, so the first stepping Update resets the particle system with the registered
        /// properties before stepping it.
        /// </summary>
        bool invalidate = true;
        /// <summary>
        /// Per-frame guard: set at the end of a stepping Update and cleared at the start of each
        /// frame by Context_OnBeginFrame.
        /// </summary>
        bool updated = false;

        INodeParameter<bool> reset;
        INodeParameter<bool> resetEmit;
        INodeParameter<float> dt;
        ParticleSystemProperties properties;
        INodeParameter<bool> emitlast;
        INodeParameter<bool> sysdt;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.invalidate = true;

            this.container = container;
            this.container.Context.OnBeginFrame += this.Context_OnBeginFrame;

            this.particles = new ParticleSystem(container.RenderDevice, ShaderManager.Instance);
            this.properties = new ParticleSystemProperties();

            this.container.BindInterface<IParticleSystemObject>(this);
            this.container.AddHandler<IParticleEffectObject>(true);
            this.container.AddHandler<IGridHashObject>(false);

            this.container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;

            this.reset = this.container.CreateParameter<bool>("Reset", false)
                            .SetBoolBehaviour(eBoolType.Impulse);
            // Reset is an impulse; any change of its value marks the system for reset on the next
            // stepping Update.
            this.reset.ValueChanged += (object sender, EventArgs args) => this.invalidate = true;

            this.resetEmit = this.container.CreateParameter<bool>("Reset Emit", false);
            this.dt = this.container.CreateParameter<float>("Dt", 0.1f);
            this.emitlast = this.container.CreateParameter<bool>("Emit Last", false);
            this.sysdt = this.container.CreateParameter<bool>("Sys Dt", false);

            this.container.RegisterProperties<ParticleSystemProperties>(this.properties, null, p => p.EvveToName());
            // Any property edited through the container raises PropertyChanged, so each setting
            // change is applied through a full Reset on the next step.
            this.properties.PropertyChanged += (object s, EventArgs a) => this.invalidate = true;
        }

        /// <summary>
        /// Clears the once-per-frame guard so the next Update of the new frame advances the system.
        /// </summary>
        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The checks are independent, so an instance that implements several particle
            // interfaces is registered in each of those roles.
            if (instance is IParticleEmitterObject)
            {
                this.particles.RegisterEmitter((IParticleEmitterObject)instance);
            }

            if (instance is IParticleBehaviourObject)
            {
                this.particles.RegisterBehaviour((IParticleBehaviourObject)instance);
            }

            if (instance is IParticleColliderObject)
            {
                this.particles.RegisterCollider((IParticleColliderObject)instance);
            }

            if (instance is IGridHashObject)
            {
                // Only one grid hash is held; a later connection replaces the earlier one.
                this.particles.GridHash = (IGridHashObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleEmitterObject)
            {
                this.particles.UnRegisterEmitter((IParticleEmitterObject)instance);
            }

            if (instance is IParticleBehaviourObject)
            {
                this.particles.UnRegisterBehaviour((IParticleBehaviourObject)instance);
            }

            if (instance is IParticleColliderObject)
            {
                this.particles.UnRegisterCollider((IParticleColliderObject)instance);
            }

            if (instance is IGridHashObject)
            {
                // The grid hash is cleared whichever grid-hash instance disconnects.
                this.particles.GridHash = null;
            }
        }

        public void Dispose()
        {
            if (this.container != null)
            {
                // Unsubscribing stops the context from calling into this node; the particle system
                // is disposed only if it implements IDisposable.
                this.container.Context.OnBeginFrame -= this.Context_OnBeginFrame;
            }

            IDisposable disposable = this.particles as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        public ParticleSystem Particles
        {
            get { return this.particles; }
        }

        /// <summary>
        /// Context time of the last stepping call, used to derive the elapsed time when Sys Dt is
        /// on.
        /// </summary>
        private float prevtime = 0;
        private bool first = true;
        public void Update(IRenderObject parent, SceneGraph.SceneGraphSettings settings)
        {
            float currtime = this.container.Context.CurrentTime;
            float timedelta = currtime - this.prevtime;
            // The first call has no previous time, so the delta is forced to 0.
            if (this.first)
            {
                timedelta = 0.0f;
                this.first = false;
            }

            // Returns on every call after the first step of a frame; the delta above is computed
            // on each call but used only by the call that steps.
            if (this.updated)
                return;

            // The reset runs before the emit-count reset and the step, so a reset frame simulates
            // from the freshly reset state.
            if (this.invalidate)
            {
                this.particles.Reset(this.properties);
                this.invalidate = false;
            }

            // Level-triggered: the emit count is reset on every stepped frame while Reset Emit
            // stays true.
            if (this.resetEmit.Value)
            {
                this.particles.ResetEmitCount();
            }

            this.particles.EmitLast = this.emitlast.Value;

            // With Sys Dt on, Dt multiplies the elapsed context time: Dt 0.1 and a 0.02 gap give
            // 0.002, and the first call gives 0. With Sys Dt off, Dt is used as is.
            float dt = this.dt.Value;
            if (this.sysdt.Value)
            {
                dt *= timedelta;
            }
            this.particles.Update(this.container.RenderContext, dt);
            // prevtime is stored only on stepping calls, so the next delta spans from this step to
            // the next one.
            this.prevtime = this.container.Context.CurrentTime;
            this.updated = true;
        }
    }
}
