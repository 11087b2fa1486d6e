/*
 * A collider declares its shape kind and an optional per-frame gate, and applies itself through a
 * collider context.
 */
using System;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public interface IParticleColliderObject : IParticleEffectObject
    {
        eParticleColliderType ColliderType { get; }

        Func<bool> UpdateProperties { get; }

        void Apply(RenderContext context, ParticleColliderContext colliderContext);
    }
}
