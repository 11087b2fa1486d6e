/*
 * Exposes a particle system and updates it from the parent and scene settings.
 */
using EvveTo.Particles;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IParticleSystemObject
    {
        ParticleSystem Particles { get; }

        void Update(IRenderObject parent, SceneGraphSettings settings);
    }
}
