namespace EvveTo.Particles
{
    /// <summary>
    /// What a particle system takes from its sub-objects: emitters, behaviours and colliders.
    /// </summary>
    public interface IParticleEffectObject
    {
    }
}
