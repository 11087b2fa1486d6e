/*
 * The shape kinds a collider reports through ColliderType.
 */
namespace EvveTo.Particles
{
    public enum eParticleColliderType
    {
        Plane,
        Sphere,
        Box,
        Sdf
    }
}
