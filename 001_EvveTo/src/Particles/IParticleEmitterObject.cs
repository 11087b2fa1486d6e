/*
 * An emitter has an optional per-frame gate and returns a result describing its emit.
 */
using System;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public interface IParticleEmitterObject : IParticleEffectObject
    {
        Func<bool> UpdateProperties { get; }

        ParticleEmitterResult Emit(RenderContext renderContext, ParticleEmitterContext emitterContext);
    }
}
