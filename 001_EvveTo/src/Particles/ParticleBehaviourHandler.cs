/*
 * Each per-stage entry point calls one private pass that walks the whole list and applies only the
 * behaviours whose Mode matches. The caller sets the order of the stages by when it calls each
 * entry point, so the four stages run in whatever sequence the caller uses.
 */
using System.Collections.Generic;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    /// <summary>
    /// The behaviours of a system, run by stage in the order they were registered.
    /// </summary>
    public class ParticleBehaviourHandler
    {
        /// <summary>
        /// A list, not a set: a behaviour registered twice runs twice, and Remove drops only its
        /// first copy.
        /// </summary>
        private readonly List<IParticleBehaviourObject> behaviours = new List<IParticleBehaviourObject>();

        /// <summary>
        /// Exposes the live list, so registering or unregistering while a caller enumerates it
        /// makes the List enumerator throw.
        /// </summary>
        public IEnumerable<IParticleBehaviourObject> Behaviours
        {
            get { return this.behaviours; }
        }

        public void RegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            this.behaviours.Add(behaviour);
        }

        public void UnRegisterBehaviour(IParticleBehaviourObject behaviour)
        {
            this.behaviours.Remove(behaviour);
        }

        public void ApplyPostEmit(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            this.Apply(context, behaviourContext, BehaviourMode.PostEmit);
        }

        public void ApplyAccumulators(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            this.Apply(context, behaviourContext, BehaviourMode.ForceAccumulator);
        }

        public void ApplyPreIntegrate(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            this.Apply(context, behaviourContext, BehaviourMode.PreIntegrate);
        }

        public void ApplyPostIntegrate(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            this.Apply(context, behaviourContext, BehaviourMode.PostIntegrate);
        }

        /// <summary>
        /// Walks every registered behaviour for each stage, so the cost grows with the total count,
        /// not with the count in that stage. A null gate means the behaviour always applies.
        /// </summary>
        private void Apply(RenderContext context, ParticleBehaviourContext behaviourContext, BehaviourMode mode)
        {
            foreach (var behaviour in this.behaviours)
            {
                if (behaviour.Mode == mode)
                {
                    // UpdateProperties returning false skips the behaviour this frame.
                    bool canApply = true;
                    if (behaviour.UpdateProperties != null)
                    {
                        canApply = behaviour.UpdateProperties();
                    }
                    if (canApply)
                    {
                        behaviour.Apply(context, behaviourContext);
                    }
                }
            }
        }
    }
}
