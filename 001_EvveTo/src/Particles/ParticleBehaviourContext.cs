/*
 * Gives particle behaviour passes access to the data store, the count manager and an optional
 * selection reader. Attribute binding is forwarded to a ParticleEffectBinder or to a binder cache.
 * Count-buffer binding and full dispatches go to the selection reader when one is present;
 * otherwise they use the count manager's emit data and indirect arguments. DispatchFrame always
 * goes to the count manager.
 */
using FeralTic.DX11;

namespace EvveTo.Particles
{
    public class ParticleBehaviourContext
    {
        private readonly IParticleDataStore dataStore;
        private readonly ParticleEffectBinder effectBinder;
        private readonly IParticleCountManager countManager;
        private readonly ParticleSelectionReaderContext selectionReader;

        /// <summary>
        /// selectionReader may be null, and each count and dispatch method chooses its branch on
        /// that null check.
        /// </summary>
        public ParticleBehaviourContext(IParticleDataStore dataStore,
                                        IParticleCountManager countManager,
                                        ParticleSelectionReaderContext selectionReader)
        {
            this.dataStore = dataStore;
            this.effectBinder = new ParticleEffectBinder(dataStore);
            this.countManager = countManager;
            this.selectionReader = selectionReader;
        }

        public float DeltaTime { get; set; }
        public IGridHashObject GridHash { get; set; }

        public bool HasSelector
        {
            get { return selectionReader != null; }
        }

        /// <summary>
        /// The capacity is taken from the Position attribute's UAV description, so this property
        /// needs a store that holds a Position buffer.
        /// </summary>
        public int MaxElementCount
        {
            get { return dataStore.GetUnorderedView(ParticleAttribute.Position).Description.Buffer.ElementCount; }
        }

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return dataStore.HasAttribute(attribute);
        }

        /// <summary>
        /// Stops at the first missing attribute; an empty argument list returns true.
        /// </summary>
        public bool CheckRequirements(params ParticleAttribute[] attributes)
        {
            foreach (var attr in attributes)
            {
                if (!HasAttribute(attr))
                { 
                    return false;
                }
            }
            return true;
        }

        public void BindForRead(EffectInstance effect, ParticleAttribute attributes)
        {
            effectBinder.BindForRead(effect, attributes);
        }

        public void BindForWrite(EffectInstance effect, ParticleAttribute attributes, bool resetPositionCounter = false)
        { 
            effectBinder.BindForWrite(effect, attributes, resetPositionCounter);
        }

        public void BindForRead(ParticleEffectBinderCache cache, ParticleAttribute attributes)
        { 
            cache.BindForRead(dataStore, attributes);
        }

        public void BindForWrite(ParticleEffectBinderCache cache, ParticleAttribute attributes,
            bool resetPositionCounter = false)
        {
            cache.BindForWrite(dataStore, attributes, resetPositionCounter);
        }

        /// <summary>
        /// Without a selector, the effect has to declare a constant buffer named cbEmitData, which
        /// is then pointed at the count manager's emit record.
        /// </summary>
        public void ApplyCountBuffer(EffectInstance effect)
        {
            if (selectionReader != null)
            {
                selectionReader.BindSelection(effect);
            }
            else
            {
                var ffBuffer = effect.Effect
                    .GetConstantBufferByName("cbEmitData").AsConstantBuffer();
                ffBuffer.SetConstantBuffer(countManager.EmitDataBuffer);
            }
        }

        public void ApplyCountBuffer(ParticleEffectBinderCache binderCache, EffectInstance effect)
        {
            if (selectionReader != null)
            {
                selectionReader.BindSelection(effect);
            }
            else
            {
                binderCache.BindCountBuffer(countManager.EmitDataBuffer);
            }
        }

        /// <summary>
        /// With a selector, threadCount is not passed on and the selector's own dispatch runs.
        /// Without one, the count manager reuses or rebuilds its indirect arguments depending on
        /// the size.
        /// </summary>
        public void DispatchAll(RenderContext context, int threadCount = 64)
        {
            if (selectionReader != null)
            {
                selectionReader.Dispatch(context);
            }
            else
            {
                countManager.DispatchAll(context, threadCount);
            }
        }

        /// <summary>
        /// Always dispatches over this frame's emitted particles through the count manager, even
        /// when a selector is present.
        /// </summary>
        public void DispatchFrame(RenderContext context, int threadCount = 64)
        {
            countManager.DispatchThisFrameEmit(context, threadCount);
        }
    }
}
