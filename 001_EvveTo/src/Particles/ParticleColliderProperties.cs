/*
 * Holds a single enabled flag for a particle collider.
 */
namespace EvveTo.Particles
{
    public class ParticleColliderProperties
    {
        public bool Enabled { get; set; }
    }
}
