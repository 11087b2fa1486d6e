/*
 * Routes a compute dispatch either over an existing selection or over all particles, and collects
 * its output into a write selection. Callers attach a write selection, which DispatchAll always
 * uses, and optionally a read selection, then call DispatchAll. The detach methods only clear the
 * stored references.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleSelectorContext : IParticleSelectorContext
    {
        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;
        private ParticleSelection readSelection;
        private ParticleSelection writeSelection;

        public ParticleSelectorContext(IParticleCountHandler particleCountHandler, ParticlesResourceBinder resourceBinder)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;
        }

        public void AttachReadSelection(ParticleSelection readSelection)
        {
            this.readSelection = readSelection;
        }

        public void DetachReadSelection()
        {
            readSelection = null;
        }

        public void AttachWriteSelection(ParticleSelection writeSelection)
        {
            this.writeSelection = writeSelection;
        }

        public void DetachWriteSelection()
        {
            writeSelection = null;
        }
        public ParticlesResourceBinder ResourceBinder => resourceBinder;
        public bool HasSelection => readSelection != null;

        /// <summary>
        /// With a read selection, the group count comes from that selection's indirect arguments,
        /// and its indices are bound while it runs. Without one, the count handler dispatches every
        /// particle. The write selection is unbound before UpdateSelectionData, so its arguments
        /// are rebuilt from the final appended count.
        /// </summary>
        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            writeSelection.AttachForWrite(graphicsContext);
            if (readSelection != null)
            {
                readSelection.AttachForRead(graphicsContext);
                readSelection.DispatchAll(graphicsContext);
                readSelection.DetachForRead(graphicsContext);
            }
            else
            {
                particleCountHandler.DispatchAll(graphicsContext);
            }
            writeSelection.DetahForWrite(graphicsContext);
            writeSelection.UpdateSelectionData(graphicsContext);
        }

        public void DispatchEmitted(Direct3D11GraphicsContext graphicsContext)
        {
            particleCountHandler.DispatchEmitted(graphicsContext);
        }
    }
}
