/*
 * Runs one selection handler against a region: each frame it builds the selection, then runs the
 * handler's accumulator and integration stages over the selected particles. Reset allocates a
 * selection sized to the region and wires a builder context for the selector. It also creates a
 * behaviour context whose reader is the new selection and which has no count manager.
 * ApplySelector must run before the Process methods in a frame so the dispatcher reflects that
 * frame's selection. The dispatcher is created once and reused across resets.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace EvveTo.Particles
{
    public class ParticleSelectorProcessorContext:System.IDisposable
    {
        private readonly FeralTic.DX11.RenderDevice device;
        private readonly IEffectManager shaderManager;

        private readonly ParticleSelectionHandler handler;

        private ParticleBehaviourContext behaviourContext;
        private IParticleDataStore dataStore;

        private ParticleSelection selection;
        private ParticleSelectionDispatcher dispatcher;
        private ParticleSelectionReaderContext newContext;
        private ParticleSelectorBuilderContext selectorContext;

        public ParticleSelectorProcessorContext(ParticleSelectionHandler handler, RenderDevice device, IEffectManager shaderManager )
        {
            this.handler = handler;
            this.device = device;
            this.shaderManager = shaderManager;
            this.dispatcher = new ParticleSelectionDispatcher(device,shaderManager);
    
        }

        public bool NeedReset
        {
            get
            {
                // Null until the first Reset; a resized region is handled by the region context
                // resetting every selector.
                return this.selection == null;
            }
        }

        public void Reset(RenderContext context, IParticleDataStore dataStore, ParticleReaderContext readerContext, int elementCount)
        {
            this.dataStore = dataStore;

            if (this.selection != null)
            {
                this.selection.Dispose();
                this.selection = null;
            }
            this.selection = new ParticleSelection(device, elementCount);
            
            this.newContext = new ParticleSelectionReaderContext(selection, dispatcher);

            // The lambda reads IsRetained each time it is asked, so a change in the handler shows
            // up without a reset.
            this.selectorContext = new ParticleSelectorBuilderContext( readerContext, this.selection,()=> this.handler.IsRetained);
            this.behaviourContext = new ParticleBehaviourContext(this.dataStore, null, newContext);
        }

        public void ApplySelector(RenderContext context)
        {
            // The selector fills the selection first; only then is its counter updated and the
            // dispatcher prepared from it with 64 as the group size.
            this.handler.ApplySelector(context, this.selectorContext);
            this.selection.UpdateCounter(context);
            this.dispatcher.UpdateDispatcher(context, this.selection, 64);
        }

        public void ProcessAccumulators(RenderContext context, float dt)
        {
            this.behaviourContext.DeltaTime = dt;
            this.handler.ApplyAccumulators(context, behaviourContext);
        }

        public void ProcessPreIntegrate(RenderContext context, float dt)
        {
            this.behaviourContext.DeltaTime = dt;
            this.handler.ApplyPreIntegrate(context, this.behaviourContext);
        }

        public void ProcessPostIntegrate(RenderContext context, float dt)
        {
            this.behaviourContext.DeltaTime = dt;
            this.handler.ApplyPostIntegrate(context, this.behaviourContext);
        }

        /// <summary>
        /// Both fields are set to null after disposal, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.selection != null)
            {
                this.selection.Dispose();
                this.selection = null;
            }
            if (this.dispatcher != null)
            {
                this.dispatcher.Dispose();
                this.dispatcher = null;
            }
        }
    }
}
