/*
 * Holds two behaviour flags: whether it is enabled and whether rotation is allowed.
 */
namespace EvveTo.Particles
{
    public class ParticleBehaviourProperties
    {
        public bool Enabled { get; set; }
        public bool AllowRotate { get; set; }
    }
}
