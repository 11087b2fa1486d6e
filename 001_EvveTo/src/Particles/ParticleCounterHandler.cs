/*
 * Reset creates or swaps the count manager only when none exists or the GPU-counting choice
 * changed, disposing the old one first, and then resets the current manager to the new capacity on
 * every call. One object fills both CountManager and EmitResultHandler, so the two change
 * together, and Dispose clears both.
 */
using System;
using FeralTic.DX11;

namespace EvveTo.Particles
{
    /// <summary>
    /// Holds the count manager of a system: counted on the CPU (StandardParticleCountManager) or
    /// on the GPU (IndirectParticleCountManager), chosen at each Reset. The manager is also the
    /// handler of the emitters' results.
    /// </summary>
    public class ParticleCounterHandler : IDisposable
    {
        private readonly RenderDevice device;
        private readonly IEffectManager shaderManager;
        private bool gpuCounter;

        public IParticleCountManager CountManager { get; private set; }

        public IParticleEmitterResultHandler EmitResultHandler { get; private set; }

        public ParticleCounterHandler(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;
            this.shaderManager = shaderManager;
        }

        public void Reset(RenderContext context, bool gpuCounter, uint maxParticles)
        {
            // Switching modes rebuilds the manager; an unchanged mode keeps the existing one and
            // only resets its counts.
            if (this.CountManager == null || this.gpuCounter != gpuCounter)
            {
                this.Dispose();
                this.gpuCounter = gpuCounter;
                if (gpuCounter)
                {
                    var manager = new IndirectParticleCountManager(this.device, this.shaderManager);
                    this.CountManager = manager;
                    this.EmitResultHandler = manager;
                }
                else
                {
                    var manager = new StandardParticleCountManager(this.device);
                    this.CountManager = manager;
                    this.EmitResultHandler = manager;
                }
            }
            // Runs on every Reset, including right after creation, so a new manager also gets its
            // capacity.
            this.CountManager.Reset(context, maxParticles);
        }

        public void Dispose()
        {
            // A second call finds CountManager null and only clears the already-null properties.
            if (this.CountManager != null)
            {
                this.CountManager.Dispose();
            }
            this.CountManager = null;
            this.EmitResultHandler = null;
        }
    }
}
