/*
 * Drives a GPU particle simulation. The constructor builds the shared handlers and a default
 * shader. Reset allocates particle storage, the collision buffer, the per-stage contexts and a
 * shader built for the given properties. Update then runs a fixed order each frame: optional emit,
 * grid hashing, behaviour accumulators, selectors, pre-integrate, forces, collisions, integration,
 * post-integrate, and optionally a late emit. Emitters, behaviours, colliders and selectors are
 * registered with their handlers. Reset must come before Update, because Update reads properties
 * and contexts that only Reset creates.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using System.Collections.Generic;

namespace EvveTo.Particles
{
    public class ParticleSystem
    {
        private EffectInstance shader;
        private RenderDevice device;
        private ParticleSystemShaderFactory shaderFactory;
        private ParticleCounterHandler counterHandler;
        private ParticleSystemProperties properties;
        private ParticleEmitterContext emitterContext;
        private ParticleColliderContext colliderContext;
        private ParticleBehaviourContext behaviourContext;
        private ParticleReaderContext readerContext;
        private Modules.Particles.DefaultParticleIntegrator integrator;
        private ParticleEmitterHandler emitHandler;
        private ParticleBehaviourHandler behaviourHandler;
        private ParticleCollisionHandler colliderHandler;
        private ParticleDataStore particleData;
        private ParticleEffectBinder effectBinder;
        /// <summary>
        /// Each registered selection handler maps to its own processor context, which is disposed
        /// when the selector is unregistered and in Dispose.
        /// </summary>
        private Dictionary<ParticleSelectionHandler, ParticleSelectorProcessorContext> selectors = new Dictionary<ParticleSelectionHandler, ParticleSelectorProcessorContext>();
        private DX11StructuredBuffer collisionBuffer;
        private DX11NullGeometry nullDrawer;
        private DX11NullIndirectDrawer indirectDrawer;

        public ParticleReaderContext ReaderContext { get { return readerContext; } }
        public ParticleDataStore ParticleData { get { return particleData; } }
        public ParticleSystemProperties Properties { get { return properties; } }
        /// <summary>
        /// When true, emission moves from the start of Update to its end, after integration and
        /// post-integrate behaviours.
        /// </summary>
        public bool EmitLast { get; set; }

        public float DeltaTime { get; private set; }

        private IEffectManager shaderManager;

        public ParticleSystem(RenderDevice device, IEffectManager shadermanager)
        {
            this.device = device;
            this.shaderManager = shadermanager;
            this.shaderFactory = new ParticleSystemShaderFactory(device, shadermanager);
            this.nullDrawer = new DX11NullGeometry(device);
            this.indirectDrawer = new DX11NullIndirectDrawer(device);

            this.nullDrawer.AssignDrawer(indirectDrawer);

            this.shader = this.shaderFactory.GetDefaultShader();
            this.counterHandler = new ParticleCounterHandler(device, shadermanager);
            this.emitHandler = new ParticleEmitterHandler(device, shadermanager);
            this.behaviourHandler = new ParticleBehaviourHandler();
            this.colliderHandler = new ParticleCollisionHandler();

            // Built on the default shader so an integrator exists before the first Reset; Reset
            // replaces both the shader and the integrator.
            this.integrator = new Modules.Particles.DefaultParticleIntegrator(this.shader);
        }


        /// <summary>
        /// Write-only; leaving it null skips the grid hash pass, and whatever value is set here is
        /// handed to the reader and behaviour contexts on every Update.
        /// </summary>
        public IGridHashObject GridHash { set { gridhash = value; } }

        private IGridHashObject gridhash;


        public void RegisterEmitter(IParticleEmitterObject emitter)
        {
            emitHandler.RegisterEmitter(emitter);
        }

        public void UnRegisterEmitter(IParticleEmitterObject emitter)
        {
            emitHandler.UnRegisterEmitter(emitter);
        }


        public void RegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            behaviourHandler.RegisterBehaviour(behaviour);
        }

        public void UnRegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            behaviourHandler.UnRegisterBehaviour(behaviour);
        }

        public void RegisterCollider(IParticleColliderObject collider)
        {
            colliderHandler.RegisterCollider(collider);
        }

        public void UnRegisterCollider(IParticleColliderObject collider)
        {
            colliderHandler.UnRegisterCollider(collider);
        }

        public void RegisterSelector(ParticleSelectionHandler selector)
        {
            // The new context gets the device and shader manager but no particle data yet; its
            // Reset call supplies the buffers.
            ParticleSelectorProcessorContext cont = new ParticleSelectorProcessorContext(
                selector,
                device,
                shaderManager);

            // Dictionary.Add throws ArgumentException if the same selector is registered twice.
            this.selectors.Add(selector, cont);
        }

        public void UnregisterSelector(ParticleSelectionHandler selector)
        {
            // The indexer throws KeyNotFoundException for a selector that was never registered;
            // the context is disposed before its entry is removed.
            ParticleSelectorProcessorContext cont = selectors[selector];
            cont.Dispose();
            this.selectors.Remove(selector);
        }

        public void ResetEmitCount(RenderContext context)
        {
            // Clears only the emit counters; particle buffers and the maximum count stay as they
            // are.
            counterHandler.CountManager.ResetCounter(context);
        }

        /// <summary>
        /// True from Reset until the end of the next Update. It triggers the one-time clearing of
        /// collision and force data and gates emission when EmitOnReset is set.
        /// </summary>
        private bool first = true;

        public void Reset(RenderContext context, ParticleSystemProperties properties)
        {
            this.properties = properties;

            // The counters take the new capacity before the buffers sized by that same
            // ParticleCount are rebuilt.
            counterHandler.Reset(context, properties.GpuCounter, (uint)properties.ParticleCount);

            // particleData and collisionBuffer are created together below, so a non-null
            // particleData means both exist from an earlier Reset.
            if (particleData != null)
            {
                particleData.Dispose();
                collisionBuffer.Dispose();
            }


            this.particleData = new ParticleDataStore(this.device, properties);
            this.effectBinder = new ParticleEffectBinder(this.particleData);

            // One writeable element of 20 bytes per particle.
            this.collisionBuffer = DX11StructuredBuffer.CreateWriteable(device, properties.ParticleCount, 20, eDxBufferMode.Default);

            first = true;

            if (this.shader != null)
            { this.shader.Dispose(); }

            // The shader depends on the properties, so it is rebuilt on every Reset.
            this.shader = this.shaderFactory.GetShader(properties);

            this.emitterContext = new ParticleEmitterContext(this.particleData, this.counterHandler.CountManager);
            this.colliderContext = new ParticleColliderContext(this.particleData, this.counterHandler.CountManager, collisionBuffer);
            this.behaviourContext = new ParticleBehaviourContext(particleData, counterHandler.CountManager, null);
            this.readerContext = new ParticleReaderContext(particleData, this.properties.ParticleCount, this.nullDrawer, this.counterHandler.CountManager);

            // The integrator is recreated because it was built on the shader instance just
            // replaced.
            this.integrator = new Modules.Particles.DefaultParticleIntegrator(this.shader);

            // Particle data and the reader context are both new objects, so every selector is
            // rebuilt against them.
            foreach (var p in selectors.Values)
            {
                p.Reset(context, particleData, readerContext, this.properties.ParticleCount);
            }
        }

        public void Update(RenderContext context, float dt, bool integrate)
        {
            foreach (var p in selectors.Values)
            {
                // A selector that flags itself for reset is rebuilt with the current data before
                // any stage uses it this frame.
                if (p.NeedReset)
                {
                    p.Reset(context, particleData, readerContext, properties.ParticleCount);
                }
            }

            DeltaTime = dt;
            if (first)
            {
                // Only on the first frame after Reset are the collision buffer and the Force
                // attribute zeroed, so integration starts from empty forces and collisions.
                integrator.ClearCollisionBuffer(context, colliderContext, behaviourContext);
                context.Context.ClearUnorderedAccessView(particleData.GetUnorderedView(ParticleAttribute.Force), SharpDX.Vector4.Zero);
            }

            // Without EmitOnReset, emission happens every frame. With it, emission happens only
            // while first is true, that is, once after each Reset.
            bool performEmit = !properties.EmitOnReset;
            if (properties.EmitOnReset)
            { performEmit = first; }

            if (!EmitLast && performEmit)
            {
                emitHandler.ProcessEmitters(context, counterHandler.EmitResultHandler, counterHandler.CountManager, emitterContext);
                // The emitted count is copied into the indirect draw arguments of the null drawer
                // that the reader context uses. The draw size therefore follows emission on the
                // GPU side.
                indirectDrawer.IndirectArgs.CopyVertexCount(context, counterHandler.CountManager.EmitDataBuffer);
                behaviourHandler.ApplyPostEmit(context, behaviourContext);
            }


            if (gridhash != null)
            {
                // Hashes particle positions, passing ParticleCount for both count arguments.
                gridhash.Apply(context, particleData.GetBuffer(ParticleAttribute.Position), properties.ParticleCount, properties.ParticleCount);
            }

            readerContext.GridHash = gridhash;

            behaviourContext.DeltaTime = DeltaTime;
            behaviourContext.GridHash = gridhash;
            behaviourHandler.ApplyAccumulators(context, behaviourContext);

            // For each selector, the selection runs first and then that selector's accumulators,
            // all after the global behaviour accumulators.
            foreach (var p in selectors.Values)
            {
                p.ApplySelector(context);
                p.ProcessAccumulators(context, dt);
            }

            behaviourHandler.ApplyPreIntegrate(context, behaviourContext);

            foreach (var p in selectors.Values)
            {
                p.ProcessPreIntegrate(context, dt);
            }

            // Forces are applied as a separate step only when colliders exist, before the
            // collision pass; Integrate gets the same flag.
            if (colliderHandler.HasColliders)
            {
                integrator.ApplyForces(context, behaviourContext);
            }

            // Collisions run every frame, even when integrate is false.
            colliderHandler.Apply(context, colliderContext, DeltaTime);

            if (integrate)
            {
                // With integrate false, only this step is skipped; behaviours, selectors and
                // emission still run.
                integrator.Integrate(context, behaviourContext, colliderContext, colliderHandler.HasColliders, dt);

            }

            behaviourHandler.ApplyPostIntegrate(context, behaviourContext);

            foreach (var p in selectors.Values)
            {
                p.ProcessPostIntegrate(context, dt);
            }

            // Late emission mirrors the early path, so exactly one of the two runs on a frame that
            // emits.
            if (EmitLast && performEmit)
            {
                emitHandler.ProcessEmitters(context, counterHandler.EmitResultHandler, counterHandler.CountManager, emitterContext);
                indirectDrawer.IndirectArgs.CopyVertexCount(context, counterHandler.CountManager.EmitDataBuffer);
                behaviourHandler.ApplyPostEmit(context, behaviourContext);
            }

            first = false;
        }

        public void Dispose()
        {
            // Releases the per-Reset resources, then every selector context, the shader, the
            // drawers and the counter handler.
            if (particleData != null)
            {
                particleData.Dispose();
                particleData = null;
            }
            if (collisionBuffer != null)
            {
                collisionBuffer.Dispose();
            }
            foreach (var p in selectors.Values)
            {
                p.Dispose();
            }
            selectors.Clear();
            if (shader != null)
            {
                shader.Dispose();
                shader = null;
            }
            nullDrawer.Dispose();
            indirectDrawer.Dispose();
            counterHandler.Dispose();
        }
    }
}
