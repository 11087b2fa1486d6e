namespace EvveTo.Particles
{
    /// <summary>
    /// Plain settings holder with no behaviour of its own.
    /// </summary>
    public class ParticleEmitterProperties
    {
        public bool Enabled { get; set; }
    }
}
