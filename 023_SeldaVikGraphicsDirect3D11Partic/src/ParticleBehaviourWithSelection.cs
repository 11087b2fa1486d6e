/*
 * Pairs a particle selector with the behaviours to run on the particles it selects.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleBehaviourWithSelection
    {
        public IParticleSelector Selection;
        public IReadOnlyList<IParticleBehaviour> Behaviours;
    }
}
