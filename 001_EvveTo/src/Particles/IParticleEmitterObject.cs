using System;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public interface IParticleEmitterObject
    {
        Func<bool> UpdateProperties { get; }

        ParticleEmitterResult Emit(RenderContext renderContext, ParticleEmitterContext emitterContext);
    }
}
