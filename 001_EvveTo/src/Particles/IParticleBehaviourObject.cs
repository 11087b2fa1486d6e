/*
 * A behaviour declares its stage, an optional per-frame gate and the work it records.
 */
using System;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public interface IParticleBehaviourObject : IParticleEffectObject
    {
        BehaviourMode Mode { get; }

        Func<bool> UpdateProperties { get; }

        void Apply(RenderContext context, ParticleBehaviourContext behaviourContext);
    }
}
