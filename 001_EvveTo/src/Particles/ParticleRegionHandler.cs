/*
 * Groups the emitters, behaviours and colliders that act on one region of the shared particle
 * buffer. Each registration and each per-frame Apply call is forwarded to one of three
 * sub-handlers created in the constructor. The caller supplies the device context and the
 * per-stage contexts, and it decides the order in which the stages run each frame. Selection
 * handlers attached here are kept in a list, and attaching or detaching one raises an event that
 * carries both this region and the selection.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Attributes;
using System.Collections.Generic;


namespace EvveTo.Particles
{
    /// <summary>
    /// Handles a specific section of particle data from the ParticleDataStore
    /// And executes emitters,behaviours and colliders
    /// </summary>
    public class ParticleRegionHandler
    {

        #region Members
        /// <summary>
        /// Attached selection handlers in attach order. List.Add does not check for duplicates, so
        /// the same handler can appear more than once.
        /// </summary>
        private List<ParticleSelectionHandler> selectionHandlers = new List<ParticleSelectionHandler>();
        /// <summary>
        /// The three sub-handlers are created once in the constructor and never replaced, so the
        /// forwarding methods and HasColliders use them without null checks.
        /// </summary>
        private ParticleEmitterHandler emitHandler;
        private ParticleBehaviourHandler behaviourHandler;
        private ParticleCollisionHandler colliderHandler;
        #endregion

        #region Public Properties

        /// <summary>
        /// The start offset of this region in the particle buffer;
        /// </summary>
        [Name("Start Offset")]
        public int RegionStart { get; set; }

        /// <summary>
        /// The capacity of this region;
        /// </summary>
        [Name("Element Count")]
        public int ElementCount { get; set; }
        #endregion

        /// <summary>
        /// Raised after the handler has been added to the list. The tuple repeats the sender, so
        /// one shared listener gets both the region and the selection in a single argument.
        /// </summary>
        public event EventHandler<Tuple<ParticleRegionHandler, ParticleSelectionHandler>> SelectionAttached;

        public event EventHandler<Tuple<ParticleRegionHandler, ParticleSelectionHandler>> SelectionDetached;
        
        /// <summary>
        /// Returns the live list itself, so it reflects later AttachSelector and DetachSelector
        /// calls.
        /// </summary>
        [Ignore]
        public IReadOnlyList<ParticleSelectionHandler> SelectionHandlers
        {
            get
            {
                return this.selectionHandlers;
            }
        }
        /// <summary>
        /// Reports only the colliders registered on this region, not any global colliders.
        /// </summary>
        [Ignore]
        public bool HasColliders
        {
            get
            {
                return colliderHandler.HasColliders;
            }
        }
        #region Constructor
        /// <summary>
        /// Creates a new particle region handler
        /// </summary>
        public ParticleRegionHandler(RenderDevice device, IEffectManager shaderManager)
        {
            emitHandler = new ParticleEmitterHandler(device, shaderManager);
            behaviourHandler = new ParticleBehaviourHandler();
            colliderHandler = new ParticleCollisionHandler();
            // With these defaults the region starts at buffer offset 0 and holds 128 elements
            // until the properties are changed.
            RegionStart = 0;
            ElementCount = 128;
        }
        #endregion

        #region Methods

        #region Registration                        

        /// <summary>
        /// Register a new emitter for this particle region
        /// </summary>
        public void RegisterEmitter(IParticleEmitterObject emitter)
        {
            // Forwarded as is. Whether a duplicate or unknown emitter is accepted is decided by
            // the emitter handler, and the same holds for behaviours and colliders below.
            emitHandler.RegisterEmitter(emitter);
        }

        /// <summary>
        /// Unregister an emitter from this particle region
        /// </summary>
        public void UnRegisterEmitter(IParticleEmitterObject emitter)
        {
            emitHandler.UnRegisterEmitter(emitter);
        }

        /// <summary>
        /// Register a new Behaviour for this particle region
        /// </summary>
        public void RegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            behaviourHandler.RegisterBehaviour(behaviour);
        }

        /// <summary>
        /// Unregister a Behaviour from this particle region
        /// </summary>
        public void UnRegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            behaviourHandler.UnRegisterBehaviour(behaviour);
        }
        /// <summary>
        /// Register a new collider for this particle region
        /// </summary>
        public void RegisterCollider(IParticleColliderObject collider)
        {
            colliderHandler.RegisterCollider(collider);
        }

        /// <summary>
        /// Unregister a collider from this particle region
        /// </summary>
        public void UnRegisterCollider(IParticleColliderObject collider)
        {
            colliderHandler.UnRegisterCollider(collider);
        }

        public void AttachSelector(ParticleSelectionHandler selectionHandler)
        {
            this.selectionHandlers.Add(selectionHandler);
            // The handler is already in the list when listeners are called, so they see it in
            // SelectionHandlers. The null check skips raising the event when nobody is subscribed.
            if(this.SelectionAttached != null)
            {
                this.SelectionAttached(this, new Tuple<ParticleRegionHandler, ParticleSelectionHandler>(this, selectionHandler));
            }
        }

        public void DetachSelector(ParticleSelectionHandler selectionHandler)
        {
            // List.Remove takes out only the first matching entry and does nothing if the handler
            // is absent. The detach event is raised in either case.
            this.selectionHandlers.Remove(selectionHandler);
            if (this.SelectionDetached != null)
            {
                this.SelectionDetached(this, new Tuple<ParticleRegionHandler, ParticleSelectionHandler>(this, selectionHandler));
            }
        }

        #endregion

        public void ApplyEmitters(RenderContext context, ParticleCounterHandler counterHandler, ParticleEmitterContext emitterContext)
        {
            // Emitters write into the counter handler's emit-result handler and count manager, so
            // the emit counts land in the same counter handler that ParticleSystemRegion resets
            // and reads.
            emitHandler.ProcessEmitters(context, counterHandler.EmitResultHandler, counterHandler.CountManager, emitterContext);
        }

        public void ApplyAccumulators(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            // The accumulator, pre-integrate and post-integrate stages all forward to one
            // behaviour handler, which decides which behaviours run in each stage.
            behaviourHandler.ApplyAccumulators(context, behaviourContext);
        }

        public void ApplyPreIntegrate(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            behaviourHandler.ApplyPreIntegrate(context, behaviourContext);
        }

        public void ApplyPostIntegrate(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            behaviourHandler.ApplyPostIntegrate(context, behaviourContext);
        }

        public void ApplyColliders(RenderContext context, ParticleColliderContext colliderContext, float dt)
        {
            // Unlike the emitter stage, the collider stage also takes the frame time step dt,
            // passed through unchanged.
            colliderHandler.Apply(context, colliderContext, dt);
        }



        #endregion
    }
}
