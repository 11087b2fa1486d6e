/*
 * Carries what a particle behaviour needs while it runs: the count handler, the resource binder,
 * the capacity and an optional selection. ApplyBindingRequirements binds the requested attributes
 * from slot 0 and records how many read and write slots they took, so the behaviour can place its
 * own resources after them. DetachBindingRequirements disposes those bindings and resets both
 * start slots to 0, so the two calls bracket the behaviour's work. AttachSelection and
 * DetachSelection switch DispatchAll between the selection and all particles.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleBehaviourContext : IParticleBehaviourContext
    {
        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;
        private int maxCount;
        /// <summary>
        /// Null means behaviours run on all particles, and ApplyOnSelection reports whether a
        /// selection is set.
        /// </summary>
        private ParticleSelection selection;

        private ParticlesResourceBinder.ParticlesReadBinderResult? bindReadResult;
        private ParticlesResourceBinder.ParticlesWriteBinderResult? bindWriteResult;

        public IParticleCountHandler CountHandler => particleCountHandler;

        public int StartReadSlot { get; private set; }

        public int StartWriteSlot { get; private set; }

        public ParticlesResourceBinder.ParticlesReadBinderResult? BindReadResult => this.bindReadResult;

        public ParticlesResourceBinder.ParticlesWriteBinderResult? BindWriteResult => this.bindWriteResult;

        public ParticleBehaviourContext(
            IParticleCountHandler particleCountHandler,
            ParticlesResourceBinder resourceBinder,
            int maxCount)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;
            this.maxCount = maxCount;
        }

        public int MaxParticleCount => this.maxCount;

        public void ApplyBindingRequirements(
            Direct3D11GraphicsContext graphicsContext,
            BindingRequirements? requirements)
        {

            // If the read binding takes 3 slots, StartReadSlot becomes 3, and the behaviour's
            // first extra read resource goes to slot 3.
            if (requirements != null)
            {
                this.bindReadResult = this.resourceBinder.BindForRead(
                    graphicsContext,
                    requirements.Value.ReadResources,
                    0);
                this.bindWriteResult = this.resourceBinder.BindForWrite(
                    graphicsContext,
                    requirements.Value.WriteResources,
                    0);

                this.StartReadSlot = this.bindReadResult.Value.ResourceCount;
                this.StartWriteSlot = this.bindWriteResult.Value.ResourceCount;
            }
            else
            {
                // With no requirements nothing is bound, and extra resources start at slot 0.
                this.StartReadSlot = 0;
                this.StartWriteSlot = 0;
                bindWriteResult = null;
                bindReadResult = null;
            }
        }

        public void DetachBindingRequirements()
        {
            if (this.bindReadResult != null)
            {
                this.bindReadResult.Value.Dispose();
                this.bindReadResult = null;
            }

            if (this.bindWriteResult != null)
            {
                this.bindWriteResult.Value.Dispose();
                this.bindWriteResult = null;
            }

            this.StartReadSlot = 0;
            this.StartWriteSlot = 0;
        }

        public void AttachSelection(ParticleSelection selection)
        {
            this.selection = selection;
        }

        public void DetachSelection()
        {
            this.selection = null;
        }

        public ParticlesResourceBinder ResourceBinder => this.resourceBinder;
        public bool ApplyOnSelection => this.selection != null;


        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            // The selection is bound for read only around its own indirect dispatch.
            if (selection != null)
            {
                selection.AttachForRead(graphicsContext);
                selection.DispatchAll(graphicsContext);
                selection.DetachForRead(graphicsContext);
            }
            else
            {
                this.particleCountHandler.DispatchAll(graphicsContext);
            }
        }

        /// <summary>
        /// Ignores any selection and always uses the count handler's emitted-particle arguments.
        /// </summary>
        public void DispatchEmitted(Direct3D11GraphicsContext graphicsContext)
        {
            this.particleCountHandler.DispatchEmitted(graphicsContext);
        }
    }
}
