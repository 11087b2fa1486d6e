/*
 * A selector has an optional per-frame gate and selects through a builder context.
 */
using System;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public interface IParticleSelectorObject
    {
        Func<bool> UpdateProperties { get; }

        void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext);
    }
}
