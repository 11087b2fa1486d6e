/*
 * Pairs one optional selector with its own behaviour and collision handlers and forwards
 * registration to them. ApplySelector runs the selector only when one is set and its gate allows
 * it. Only the force-accumulator, pre-integrate and post-integrate stages are forwarded to the
 * behaviours.
 */
using FeralTic.DX11;

namespace EvveTo.Particles
{
    /// <summary>
    /// A selector with the behaviours and colliders that run on the particles it selects.
    /// </summary>
    public class ParticleSelectionHandler
    {
        private readonly ParticleBehaviourHandler behaviourHandler = new ParticleBehaviourHandler();
        private readonly ParticleCollisionHandler colliderHandler = new ParticleCollisionHandler();

        /// <summary>
        /// Null means there is no selection step, and ApplySelector returns without doing any work.
        /// </summary>
        public IParticleSelectorObject Selector { get; set; }

        /// <summary>
        /// When set, the selection of the last frame is kept and added to.
        /// </summary>
        public bool IsRetained { get; set; }

        public void RegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            this.behaviourHandler.RegisterBehaviour(behaviour);
        }

        public void UnRegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            this.behaviourHandler.UnRegisterBehaviour(behaviour);
        }

        public void RegisterCollider(IParticleColliderObject collider)
        {
            this.colliderHandler.RegisterCollider(collider);
        }

        public void UnRegisterCollider(IParticleColliderObject collider)
        {
            this.colliderHandler.UnRegisterCollider(collider);
        }

        public void ApplySelector(RenderContext context, ParticleSelectorBuilderContext selectorContext)
        {
            // Copied to a local so that the null check and the later calls use the same selector
            // even if the property is reassigned meanwhile.
            var selector = this.Selector;
            if (selector == null)
            {
                return;
            }
            // A null gate selects on every call; a false result skips selection for this call.
            bool canApply = true;
            if (selector.UpdateProperties != null)
            {
                canApply = selector.UpdateProperties();
            }
            if (canApply)
            {
                selector.Select(context, selectorContext);
            }
        }

        /// <summary>
        /// Each forwarder runs only the behaviours registered on this handler whose Mode matches
        /// that stage.
        /// </summary>
        public void ApplyAccumulators(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            this.behaviourHandler.ApplyAccumulators(context, behaviourContext);
        }

        public void ApplyPreIntegrate(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            this.behaviourHandler.ApplyPreIntegrate(context, behaviourContext);
        }

        public void ApplyPostIntegrate(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            this.behaviourHandler.ApplyPostIntegrate(context, behaviourContext);
        }
    }
}
