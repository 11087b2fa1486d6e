namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Plain settings holder with no validation; EmitCount may be zero or negative.
    /// </summary>
    public sealed class ParticleEmitterSettings
    {
        /// <summary>
        /// Gets or sets the rate using which the <see cref="IParticleEmitter"/> must operate
        /// the emit operations.
        /// </summary>
        public EmitterRate Rate { get; set; }

        /// <summary>
        /// Gets or sets the amount of emitter operations the behaviour must perform.
        /// </summary>
        public int EmitCount { get; set; }
    }
}
