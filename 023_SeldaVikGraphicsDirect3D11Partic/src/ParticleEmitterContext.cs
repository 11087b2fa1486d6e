/*
 * Bundles the count handler and resource binder given at construction with a per-step DeltaTime
 * that the caller sets. Only the binder and DeltaTime are exposed.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleEmitterContext
    {
        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;

        public ParticleEmitterContext(IParticleCountHandler particleCountHandler, ParticlesResourceBinder resourceBinder)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;
        }

        public float DeltaTime { get; set; }
        public ParticlesResourceBinder ResourceBinder => resourceBinder;
    }
}
