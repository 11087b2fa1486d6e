/*
 * Pairs a particle selection with a list of behaviours, as two public fields.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public sealed class ParticleSelectionProcessor
    {
        public ParticleSelection Selection;
        public IReadOnlyList<IParticleBehaviour> Behaviour;
    }
}
