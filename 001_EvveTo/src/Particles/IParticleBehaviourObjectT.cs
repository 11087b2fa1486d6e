/*
 * Adds a typed, settable properties object to a behaviour.
 */
namespace EvveTo.Particles
{
    public interface IParticleBehaviourObject<T> : IParticleBehaviourObject
    {
        T Properties { get; set; }
    }
}
