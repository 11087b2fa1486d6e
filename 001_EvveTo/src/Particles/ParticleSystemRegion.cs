/*
 * Runs a GPU particle simulation over one shared particle buffer that is split among attached
 * regions, each with its own context, plus global behaviours and colliders that act on every
 * region. Reset must run before the first Update, because it builds the particle data, collision
 * buffer, shader, integrator, reader contexts and aggregate selection from the given properties,
 * then resets every region and selector context. Update runs one frame in a fixed order of stages,
 * and EmitLast moves emission from the start to the end. After emission the regions are merged
 * into one selection whose count drives indirect drawing and dispatch through ReaderContext.
 */
namespace EvveTo.Particles
{
    using EvveTo.Modules.Particles;
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX;
    using SharpDX.Direct3D11;
    using System.Collections.Generic;

    public class ParticleSystemRegion
    {
        /// <summary>
        /// One context per attached region, created in AttachRegion and disposed in DetachRegion or
        /// Dispose. Selector contexts below follow the same lifecycle.
        /// </summary>
        private Dictionary<ParticleRegionHandler, ParticleRegionContext> regions = new Dictionary<ParticleRegionHandler, ParticleRegionContext>();
        private Dictionary<ParticleSelectionHandler, ParticleSelectorProcessorContext> selectors = new Dictionary<ParticleSelectionHandler, ParticleSelectorProcessorContext>(); 
        /// <summary>
        /// True after construction and after each Reset, so the next Update clears the force
        /// attribute and each region's colliders once before simulating.
        /// </summary>
        private bool first = true;

        private EffectInstance shader;
        private IEffectManager shadermanager;
        private RenderDevice device;

        private ParticleSystemShaderFactory shaderFactory;
        private ParticleCounterHandler counterHandler;
        private ParticleSystemProperties properties;
        private ParticleBehaviourHandler globalBehaviourHandler;
        private ParticleCollisionHandler globalColliderHandler;

        // Default Context in use by internal processes
        private ParticleReaderContext readerContext;
        
        // User Interop Context: wraps the default context together with the aggregate region selection.
        private ParticleReaderContext regionContext;

        /// <summary>
        /// Merges the regions into regionAggregateSelection. The dispatcher and indirectDrawer then
        /// take their sizes from that selection's count.
        /// </summary>
        private AggregateRegionSelector regionAggregate;
        private ParticleSelection regionAggregateSelection;
        private ParticleSelectionDispatcher regionAggregateDispatcher;

        /// <summary>
        /// Built from a shader instance, so Reset rebuilds it whenever the shader is replaced.
        /// </summary>
        private DefaultParticleIntegrator integrator;
        private ParticleDataStore particleData;
        private ParticleEffectBinder effectBinder;

        /// <summary>
        /// One element per particle. It is recreated together with the particle data in Reset and
        /// handed to every region context.
        /// </summary>
        private DX11StructuredBuffer collisionBuffer;
        private DX11NullGeometry nullDrawer;
        private DX11NullIndirectDrawer indirectDrawer;

        /// <summary>
        /// Global behaviours act on every region after that stage's per-region work. Each
        /// behaviour's Mode picks the stage it runs in.
        /// </summary>
        public ParticleBehaviourHandler GlobalBehaviours
        {
            get
            {
                return this.globalBehaviourHandler;
            }
        }

        public ParticleCollisionHandler GlobalColliders
        {
            get
            {
                return this.globalColliderHandler;
            }
        }

        /// <summary>
        /// Also releases the region aggregate selection, the region and selector contexts, the counter handler and the null drawer.
        /// </summary>
        public void Dispose()
        {
            if (this.particleData != null)
            {
                this.particleData.Dispose();
                this.particleData = null;
            }

            if (this.collisionBuffer != null)
            {
                this.collisionBuffer.Dispose();
                this.collisionBuffer = null;
            }

            if (this.indirectDrawer != null)
            {
                this.indirectDrawer.Dispose();
                this.indirectDrawer = null;
            }

            if (this.shader != null)
            {
                this.shader.Dispose();
                this.shader = null;
            }

            if (this.regionAggregateSelection != null)
            {
                this.regionAggregateSelection.Dispose();
                this.regionAggregateSelection = null;
            }

            foreach (var regionContextItem in this.regions.Values)
            {
                regionContextItem.Dispose();
            }
            this.regions.Clear();

            foreach (var selectorContext in this.selectors.Values)
            {
                selectorContext.Dispose();
            }
            this.selectors.Clear();

            if (this.counterHandler != null)
            {
                this.counterHandler.Dispose();
                this.counterHandler = null;
            }

            if (this.nullDrawer != null)
            {
                this.nullDrawer.Dispose();
                this.nullDrawer = null;
            }
        }

        /// <summary>
        /// Returns the wrapping context built in Reset, not the internal readerContext, so users
        /// read particles through the aggregate region selection. It is null until Reset runs.
        /// </summary>
        public ParticleReaderContext ReaderContext
        {
            get
            {
                return this.regionContext;
            }
        }

        public ParticleSystemProperties Properties
        {
            get
            {
                return this.properties;
            }
        }

        /// <summary>
        /// When false, emission and aggregation run at the start of Update, so new particles pass
        /// through every stage in the same frame. When true, they move to the end, so particles
        /// emitted in a frame are first simulated in the next Update.
        /// </summary>
        public bool EmitLast
        {
            get;
            set;
        }

        /// <summary>
        /// Create a particle system region.
        /// </summary>
        public ParticleSystemRegion(RenderDevice device, IEffectManager shadermanager)
        {
            this.shadermanager = shadermanager;
            this.device = device;
            this.shaderFactory = new ParticleSystemShaderFactory(device, shadermanager);

            this.nullDrawer = new DX11NullGeometry(device);
            this.indirectDrawer = new DX11NullIndirectDrawer(device);
            // The null geometry draws through the indirect drawer, whose arguments Update fills
            // from the aggregate selection.
            this.nullDrawer.AssignDrawer(this.indirectDrawer);

            // This default shader lives only until the first Reset, which disposes it and swaps in
            // one built from the properties.
            this.shader = this.shaderFactory.GetDefaultShader();
            this.counterHandler = new ParticleCounterHandler(device, shadermanager);
            this.integrator = new DefaultParticleIntegrator(this.shader);
            globalBehaviourHandler = new ParticleBehaviourHandler();
            globalColliderHandler = new ParticleCollisionHandler();

            regionAggregate = new AggregateRegionSelector(device, shadermanager);
            regionAggregateDispatcher = new ParticleSelectionDispatcher(device, shadermanager);
        }
        
        
        public void AttachRegion(ParticleRegionHandler region)
        {
            // Dictionary.Add throws if the region is already attached. The new context is not
            // reset here: Reset resets every attached context, while Update resets only those that
            // report NeedReset.
            var context = new ParticleRegionContext(region, device, this.shadermanager);
            this.regions.Add(region, context);
        }

        public void DetachRegion(ParticleRegionHandler region)
        {
            // The indexer throws KeyNotFoundException for a region that was never attached, before
            // anything is disposed.
            var context = this.regions[region];
            context.Dispose();
            this.regions.Remove(region);
        }

        public void RegisterSelector(ParticleSelectionHandler selector)
        {
            // As with regions, registering the same selector twice throws from Dictionary.Add.
            var context = new ParticleSelectorProcessorContext(selector, device, this.shadermanager);
            this.selectors.Add(selector, context);
        }

        public void UnregisterSelector(ParticleSelectionHandler selector)
        {
            var context = this.selectors[selector];
            context.Dispose();
            this.selectors.Remove(selector);
        }

        public void Reset(RenderContext context, ParticleSystemProperties properties)
        {
            this.properties = properties;
            // The checked cast would throw OverflowException for a negative count, which the
            // properties setter already prevents. It runs before any old buffers are released.
            this.counterHandler.Reset(context, properties.GpuCounter, checked((uint)properties.ParticleCount));
            
            // particleData and collisionBuffer are always created together, so a non-null
            // particleData means the previous collision buffer exists and is disposed with it.
            if (this.particleData != null)
            {
                this.particleData.Dispose();
                this.collisionBuffer.Dispose();
            }

            this.particleData = new ParticleDataStore(this.device, properties);
            this.effectBinder = new ParticleEffectBinder(particleData);
            this.collisionBuffer = DX11StructuredBuffer.CreateWriteable(this.device, properties.ParticleCount, 20, eDxBufferMode.Default);

            // Makes the next Update clear forces and colliders on the new buffers.
            this.first = true;

            if(this.shader != null)
            {
                this.shader.Dispose();
            }
            // The integrator and readerContext are rebuilt below because they capture the shader
            // and the particle data respectively.
            this.shader = this.shaderFactory.GetShader(properties);
            
            this.readerContext = new ParticleReaderContext(this.particleData, this.properties.ParticleCount, this.nullDrawer, this.counterHandler.CountManager);
            this.integrator = new DefaultParticleIntegrator(this.shader);

            if(this.regionAggregateSelection != null)
            {
                this.regionAggregateSelection.Dispose();
            }
            // Sized for every particle, so the aggregate selection can hold the ID of each
            // particle once.
            this.regionAggregateSelection = new ParticleSelection(this.device, this.properties.ParticleCount);

            var selectionRegionContext = new ParticleSelectionReaderContext(this.regionAggregateSelection, this.regionAggregateDispatcher);

            // Wraps readerContext together with the aggregate selection and its dispatcher.
            // ReaderContext hands this object out.
            this.regionContext = new ParticleReaderContext(
                this.readerContext,
                selectionRegionContext,
                this.nullDrawer);

            // Regions are reset before selectors, and selectors receive regionContext, so both
            // work on the new particle data and the new selection.
            foreach(var kv in this.regions)
            {
                kv.Value.Reset(context, this.particleData, this.collisionBuffer, this.properties.GpuCounter);
            }

            foreach(var selector in selectors.Values)
            {
                selector.Reset(context, particleData, this.regionContext, this.properties.ParticleCount);
            }
        }

        /// <summary>
        /// Update the particle system
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dt"></param>
        public void Update(RenderContext context, float dt)
        {
            // Assumes Reset has already run: particleData, properties and collisionBuffer are
            // created only there, and the first-frame block dereferences particleData.
            context.CleanUpVS();            

            foreach(var kv in this.regions)
            {
                if (kv.Value.NeedReset)
                {
                    kv.Value.Reset(context, this.particleData, this.collisionBuffer, this.properties.GpuCounter);
                }
            }

            foreach(var selector in this.selectors.Values)
            {
                if (selector.NeedReset)
                {
                    selector.Reset(context, this.particleData, this.regionContext, this.properties.ParticleCount);
                }
            }

            // Runs once after each Reset. It zeroes the Force attribute of every particle and
            // clears each region's colliders before any stage accumulates into them.
            if (first)
            {
                context.Context.ClearUnorderedAccessView(this.particleData.GetUnorderedView(ParticleAttribute.Force), Vector4.Zero);
                
                foreach(var kv in regions)
                {
                    kv.Value.ClearColliders(context, integrator);
                }
                first = false;
            }

            if (!EmitLast)
            {
                // resolve any emitter
                foreach (var kv in regions)
                {
                    kv.Value.ProcessEmitters(context);
                }

                // The aggregate is rebuilt only after every region has emitted. UpdateCounter must
                // follow it so the count buffer holds this frame's count before the dispatcher and
                // the indirect arguments read the selection.
                this.regionAggregate.Aggregate(context, regions.Values, this.regionAggregateSelection);
                this.regionAggregateSelection.UpdateCounter(context);
                this.regionAggregateDispatcher.UpdateDispatcher(context, this.regionAggregateSelection, 64);                
                this.indirectDrawer.IndirectArgs.CopyVertexCount(context, this.regionAggregateSelection.SelectionBuffer.UnorderedView);
            }

            // resolve accumulators
            foreach (var kv in regions)
            {
                kv.Value.ProcessAccumulators(context, dt);
            }

            foreach (var behaviour in globalBehaviourHandler.Behaviours)
            {
                // The global behaviour list is scanned three times per frame, once per mode, and
                // each scan runs only the behaviours whose Mode matches that stage.
                if (behaviour.Mode == BehaviourMode.ForceAccumulator)
                {
                    bool canApply = true;

                    if (behaviour.UpdateProperties != null)
                    {
                        // UpdateProperties is called once per behaviour per frame, before the loop
                        // over regions. Returning false skips that behaviour for all regions this
                        // frame, and a null delegate means it always applies.
                        canApply = behaviour.UpdateProperties();
                    }

                    if (canApply)
                    {
                        foreach (var kv in regions)
                        {
                            kv.Value.ProcessCustom(context, behaviour);
                        }
                    }
                }
            }

            // apply selectors for subsequent operations
            foreach (var selector in selectors.Values)
            {
                // Each selector first rebuilds its selection and then runs its accumulators on it,
                // after the region and global accumulator stages above.
                selector.ApplySelector(context);
                selector.ProcessAccumulators(context, dt);
            }

            // apply pre-integrate behaviours
            foreach (var kv in regions)
            {
                kv.Value.ProcessPreIntegrate(context, dt);
            }

            foreach (var behaviour in globalBehaviourHandler.Behaviours)
            {
                if (behaviour.Mode == BehaviourMode.PreIntegrate)
                {
                    bool canApply = true;

                    if (behaviour.UpdateProperties != null)
                    {
                        canApply = behaviour.UpdateProperties();
                    }

                    if (canApply)
                    {
                        foreach (var kv in regions)
                        {
                            kv.Value.ProcessCustom(context, behaviour);
                        }
                    }
                }
            }

            foreach (var selector in selectors.Values)
            {
                selector.ProcessPreIntegrate(context, dt);
            }

            // resolve colliders and apply forces
            bool active = globalColliderHandler.HasColliders;

            if (!active)
            {
                foreach (var kv in regions)
                {
                    if (kv.Value.HasCollider)
                    {
                        active = true;
                    }
                }
            }

            if (active)
            {
                foreach (var kv in regions)
                {
                    kv.Value.ApplyForces(context, integrator);
                }
            }

            // resolve colliders
            foreach (var kv in regions)
            {
                // Region colliders run for every region whether or not active is set. Global
                // colliders follow, gated by the same UpdateProperties check as global behaviours.
                kv.Value.ProcessColliders(context, dt);
            }

            foreach (var collider in globalColliderHandler.Colliders)
            {
                bool canApply = true;

                if (collider.UpdateProperties != null)
                {
                    canApply = collider.UpdateProperties();
                }

                if (canApply)
                {
                    foreach (var kv in regions)
                    {
                        kv.Value.ProcessCustom(context, collider);
                    }
                }
            }


            // integrate particles
            foreach (var kv in regions)
            {
                // Integration runs after all force and collider stages and before the
                // post-integrate behaviours.
                kv.Value.Integrate(context, integrator, dt, active);
            }

            // apply post-integrate behaviours
            foreach (var kv in regions)
            {
                kv.Value.ProcessPostIntegrate(context, dt);
            }

            foreach (var behaviour in globalBehaviourHandler.Behaviours)
            {
                if (behaviour.Mode == BehaviourMode.PostIntegrate)
                {
                    bool canApply = true;

                    if (behaviour.UpdateProperties != null)
                    {
                        canApply = behaviour.UpdateProperties();
                    }

                    if (canApply)
                    {
                        foreach (var kv in regions)
                        {
                            kv.Value.ProcessCustom(context, behaviour);
                        }
                    }
                }
            }

            foreach (var selector in selectors.Values)
            {
                selector.ProcessPostIntegrate(context, dt);
            }

            // Same emission and aggregation sequence as at the start of Update, now placed after
            // the post-integrate stage.
            if (this.EmitLast)
            {
                // resolve any emitter
                foreach (var kv in regions)
                {
                    kv.Value.ProcessEmitters(context);
                }

                this.regionAggregate.Aggregate(context, regions.Values, this.regionAggregateSelection);
                this.regionAggregateSelection.UpdateCounter(context);
                this.regionAggregateDispatcher.UpdateDispatcher(context, this.regionAggregateSelection, 64);
                this.indirectDrawer.IndirectArgs.CopyVertexCount(context, this.regionAggregateSelection.SelectionBuffer.UnorderedView);
            }
        }       

        public void ResetEmitCount(RenderContext context)
        {
            // Resets only the counter held by the counter handler's count manager. The particle
            // data is left untouched.
            this.counterHandler.CountManager.ResetCounter(context);
        }
    }
}
