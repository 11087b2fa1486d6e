/*
 * Owns the per-region GPU state of a particle system and drives each simulation stage over it.
 * Reset carves a region out of the main data store and collision buffer, then rebuilds the
 * emitter, behaviour, collider and reader contexts around the counter handler's count manager.
 * NeedReset tells the caller when the handler's start or size no longer match. Each selection
 * handler on the region handler gets its own selector processor context, kept in step through the
 * handler's attach and detach events. The Process, Integrate and force methods use the contexts
 * built in Reset, so Reset must run first.
 */
using System.Collections.Generic;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using EvveTo.Modules.Particles;

namespace EvveTo.Particles
{
    public class ParticleRegionContext:System.IDisposable
    {
        private readonly FeralTic.DX11.RenderDevice device;
        private readonly IEffectManager shaderManager;

        private readonly ParticleRegionHandler handler;
        private ParticleRegionDataStore regionDataStore;

        private ParticleCounterHandler counterHandler;
        private ParticleEmitterContext emitterContext;

        private ParticleBehaviourContext behaviourContext;

        DX11StructuredBufferRegion colliderRegion;
        private ParticleColliderContext colliderContext;

        private ParticleReaderContext readerContext;
        /// <summary>
        /// Keyed by selection handler; attaching the same handler twice throws from Dictionary.Add.
        /// </summary>
        private Dictionary<ParticleSelectionHandler, ParticleSelectorProcessorContext> selectors = new Dictionary<ParticleSelectionHandler, ParticleSelectorProcessorContext>();

        public ParticleRegionContext(ParticleRegionHandler handler, RenderDevice device, IEffectManager shaderManager )
        {
            this.handler = handler;
            this.device = device;
            this.shaderManager = shaderManager;
            // The counter handler lives as long as this object, and each Reset reuses it with the
            // new element count.
            this.counterHandler = new ParticleCounterHandler(device, shaderManager);
            
            // Handlers already present are attached before subscribing, so only later ones arrive
            // through the events.
            foreach(var select in this.handler.SelectionHandlers)
            {
                AttachSelector(select);
            }
            this.handler.SelectionAttached += handler_SelectionAttached;
            this.handler.SelectionDetached += handler_SelectionDetached;
        }

        void handler_SelectionDetached(object sender, System.Tuple<ParticleRegionHandler, ParticleSelectionHandler> e)
        {
            DetachSelector(e.Item2);
        }

        void handler_SelectionAttached(object sender, System.Tuple<ParticleRegionHandler, ParticleSelectionHandler> e)
        {
            AttachSelector(e.Item2);
        }

        public void AttachSelector(ParticleSelectionHandler selector)
        {
            var newSelection = new ParticleSelectorProcessorContext(selector, device, shaderManager);
            selectors.Add(selector, newSelection);
        }
        public void DetachSelector(ParticleSelectionHandler selector)
        {
            // The indexer throws KeyNotFoundException if this selector was never attached.
            ParticleSelectorProcessorContext c= selectors[selector];
            c.Dispose();
            selectors.Remove(selector);
        }

        public bool HasCollider
        {
            get
            {
                return handler.HasColliders;
            }
        }

        public int RegionStartOffset { get { return handler.RegionStart; } }
        public int RegionElementCount { get { return handler.ElementCount; } }

        public void ApplyCountBuffer(EffectInstance shader)
        {
            this.behaviourContext.ApplyCountBuffer(shader);
        }

        /// <summary>
        /// Dispatches through the region's own count manager, so the count covers the whole region
        /// rather than any selection.
        /// </summary>
        public void DispatchAll(RenderContext context, int groupSize)
        {
            this.counterHandler.CountManager.DispatchAll(context, groupSize);
        }

        public bool NeedReset
        {
            get
            {
                // True before the first Reset or when the handler moved or resized the region,
                // e.g. start 0 with 1000 elements against a store built at 0 with 500.
                return  this.regionDataStore == null ||
                        this.handler.RegionStart != this.regionDataStore.StartOffset ||
                        this.handler.ElementCount != this.regionDataStore.ElementCount;
            }
        }

        /// <summary>
        /// Rebuilds in a fixed order: region data store over mainDatastore's buffers, collision
        /// region, counter, then emitter, behaviour, collider and reader contexts, and finally
        /// every selector. The checked cast makes a negative element count throw OverflowException.
        /// </summary>
        public void Reset(RenderContext context, ParticleDataStore mainDatastore, DX11StructuredBuffer collisionBuffer, bool useGpuCounter)
        {
            // The old data store and collider region are disposed before new ones are made over
            // the same buffers.
            if (regionDataStore != null)
            {
                regionDataStore.Dispose();
                regionDataStore = null;

                //reset collider data
                colliderRegion.Dispose();
            }

            //Reset data store
            regionDataStore = new ParticleRegionDataStore(device, mainDatastore.Buffers, handler.RegionStart, handler.ElementCount);

            //Reset collider
            colliderRegion = new DX11StructuredBufferRegion(device, collisionBuffer, handler.RegionStart, handler.ElementCount);
            //Reset Counter 
            counterHandler.Reset(context, useGpuCounter, checked((uint)handler.ElementCount));

            //Emitter contexts
            emitterContext = new ParticleEmitterContext(regionDataStore, counterHandler.CountManager);

            //Integrator contexts
            behaviourContext = new ParticleBehaviourContext(regionDataStore, counterHandler.CountManager, null);

            //Collider context
            colliderContext = new ParticleColliderContext(regionDataStore, counterHandler.CountManager, colliderRegion);

            // The reader context gets no null drawer; selectors read the region through it.
            readerContext = new ParticleReaderContext(regionDataStore, handler.ElementCount, null, counterHandler.CountManager);

            // Each selector is reset with the new reader context and sized to the region's element
            // count.
            foreach (var k in selectors.Values)
            {
                k.Reset(context, regionDataStore,readerContext, handler.ElementCount);
            }
        }

        public void ProcessEmitters(RenderContext context)
        {
            handler.ApplyEmitters(context, counterHandler, emitterContext);
        }

        public void ProcessCustom(RenderContext context, IParticleBehaviourObject behaviour)
        {
            behaviour.Apply(context, behaviourContext);
        }

        public void ProcessCustom(RenderContext context, IParticleColliderObject collider)
        {
            collider.Apply(context, colliderContext);
        }

        public void ProcessAccumulators(RenderContext context, float dt)
        {
            // Selectors attached after the last Reset have no selection yet and are reset here
            // before they are used.
            foreach (var k in selectors.Values)
            {
                if (k.NeedReset)
                {
                    k.Reset(context, regionDataStore,readerContext, handler.ElementCount);
                }
            }

            // Region accumulators run before the selectors. Each selector then rebuilds its
            // selection and runs its own accumulators over it.
            behaviourContext.DeltaTime = dt;
            handler.ApplyAccumulators(context, behaviourContext);

            foreach (var k in selectors.Values)
            {
                k.ApplySelector(context);
                k.ProcessAccumulators(context, dt);
            }
        }

        public void ProcessColliders(RenderContext context, float dt)
        {
            handler.ApplyColliders(context, colliderContext, dt);
        }

        public void ProcessPreIntegrate(RenderContext context, float dt)
        {
            behaviourContext.DeltaTime = dt;
            this.handler.ApplyPreIntegrate(context, behaviourContext);

            foreach (var k in selectors.Values)
            {
                k.ProcessPreIntegrate(context, dt);
            }
        }

        public void ProcessPostIntegrate(RenderContext context, float dt)
        {
            behaviourContext.DeltaTime = dt;
            this.handler.ApplyPostIntegrate(context, behaviourContext);

            foreach (var k in selectors.Values)
            {
                k.ProcessPostIntegrate(context, dt);
            }
        }

        public void Integrate(RenderContext context, DefaultParticleIntegrator integrator, float dt, bool hasGlobaColliders)
        {
            // Collision is handled when either the region or the global set has colliders; the
            // bitwise OR evaluates both sides.
            integrator.Integrate(context, behaviourContext, colliderContext, handler.HasColliders | hasGlobaColliders, dt);
        }

        public void ApplyForces(RenderContext context, DefaultParticleIntegrator integrator)
        {
            integrator.ApplyForces(context, behaviourContext);
        }

        public void ClearColliders(RenderContext context, DefaultParticleIntegrator integrator)
        {
            integrator.ClearCollisionBuffer(context, colliderContext, behaviourContext);
        }

        /// <summary>
        /// Unsubscribes first so later attach or detach events do not reach this context.
        /// </summary>
        public void Dispose()
        {
            this.handler.SelectionAttached -= handler_SelectionAttached;
            this.handler.SelectionDetached -= handler_SelectionDetached;

            // Nothing was allocated before the first Reset, so disposal is skipped in that case.
            if (regionDataStore != null)
            {
                regionDataStore.Dispose();
                counterHandler.CountManager.Dispose();

                colliderRegion.Dispose();
            }
        }
    }
}
