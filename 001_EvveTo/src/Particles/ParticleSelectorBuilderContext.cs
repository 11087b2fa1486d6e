/*
 * Hands a selector handler what it needs to build a selection from a region's particles: attribute
 * reads, emit data, the optional input selection and the output selection. The input selection
 * comes from the reader context, so a selector can narrow an earlier selection. Results go to
 * writeSelection through append or write binds. Dispatch follows the reader context's rule: over
 * the input selection when there is one, otherwise over all particles.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace EvveTo.Particles
{
    public class ParticleSelectorBuilderContext
    {
        private readonly System.Func<bool> isRetainedFunc;
        private readonly ParticleEffectBinder effectBinder;
        private readonly ParticleReaderContext readerContext;
        private readonly ParticleSelection writeSelection;

        public bool IsRetained
        {
            get
            {
                return this.isRetainedFunc();
            }
        }

        public ParticleSelectorBuilderContext(ParticleReaderContext readerContext,ParticleSelection writeSelection, System.Func<bool> isRetainedFunc)
        {
            this.isRetainedFunc = isRetainedFunc;
            // A null callback is replaced with one returning false, so IsRetained never throws on
            // it.
            if (this.isRetainedFunc == null) this.isRetainedFunc = ()=>false;
            this.writeSelection = writeSelection;
            this.readerContext = readerContext;
            this.effectBinder = new ParticleEffectBinder(readerContext.DataStore);
        }

        public bool HasSelection
        {
            get { return readerContext.HasSelection; }
        }

        public void BindForRead(EffectInstance effect, ParticleAttribute attribute)
        {
            this.effectBinder.BindForRead(effect, attribute);
        }

        /// <summary>
        /// Does what BindEmitData does, then binds the output selection for append with argument 0.
        /// </summary>
        public void BindDefaults(EffectInstance effect)
        {
            EffectConstantBuffer cb = effect.Effect.GetConstantBufferByName("cbEmitData").AsConstantBuffer();
            cb.SetConstantBuffer(readerContext.CountManager.EmitDataBuffer);

            if (readerContext.HasSelection)
            {
                readerContext.Selection.BindSelection(effect);
            }

            this.writeSelection.BindAppend(effect, 0);
        }

        public void BindEmitData(EffectInstance effect)
        {
            EffectConstantBuffer cb = effect.Effect.GetConstantBufferByName("cbEmitData").AsConstantBuffer();
            cb.SetConstantBuffer(readerContext.CountManager.EmitDataBuffer);

            if (readerContext.HasSelection)
            {
                readerContext.Selection.BindSelection(effect);
            }
        }

        /// <summary>
        /// Binds the output selection for direct writes instead of appends.
        /// </summary>
        public void BindWrite(EffectInstance effect)
        {
            this.writeSelection.BindWrite(effect);
        }

        /// <summary>
        /// groupSize is only used when there is no input selection.
        /// </summary>
        public void DispatchAll(RenderContext context, int groupSize)
        {
            if (readerContext.HasSelection) readerContext.Selection.Dispatch(context);
            else readerContext.CountManager.DispatchAll(context, groupSize);
            
        }
    }
}
