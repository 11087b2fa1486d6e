/*
 * Gives emitters access to the particle data store. It binds attributes on effects or binder
 * caches, attaches attribute UAVs to the output merger for pixel-shader writes, and binds the
 * emit-count constant buffer. It can also wrap the Position UAV as a result whose hidden counter
 * reports how many particles were emitted.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class ParticleEmitterContext
    {
        private readonly IParticleDataStore dataStore;
        private readonly ParticleEffectBinder effectBinder;
        private readonly IParticleCountManager countManager;

        public ParticleEmitterContext(IParticleDataStore dataStore, IParticleCountManager countManager)
        {
            this.dataStore = dataStore;
            effectBinder = new ParticleEffectBinder(dataStore);
            this.countManager = countManager;
        }

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return dataStore.HasAttribute(attribute);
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

        public void BindForWrite(ParticleEffectBinderCache cache, ParticleAttribute attributes, bool resetPositionCounter = false)
        {
            cache.BindForWrite(dataStore, attributes, resetPositionCounter);
        }

        /// <summary>
        /// Views take consecutive slots from startSlot in argument order, and an empty
        /// render-target array is passed. For example, slot 1 with Position and Velocity and no
        /// reset gives counts [-1, 0]. Position keeps its counter, and every other attribute has
        /// its counter set to 0.
        /// </summary>
        public void AttachToPipeline(RenderContext context, int startSlot, bool resetPositionCounter, params ParticleAttribute[] attributes)
        {
            var views = new UnorderedAccessView[attributes.Length];
            var counts = new int[attributes.Length];
            for (int i = 0; i < attributes.Length; i++)
            {
                views[i] = dataStore.GetUnorderedView(attributes[i]);
                counts[i] = (attributes[i] == ParticleAttribute.Position && !resetPositionCounter) ? -1 : 0;
            }
            context.Context
                .OutputMerger.SetTargets(startSlot, views, counts, new RenderTargetView[0]);
        }

        /// <summary>
        /// The effect has to declare a constant buffer named cbEmitData.
        /// </summary>
        public void ApplyCountBuffer(EffectInstance effect)
        {
            var ffBuffer = effect.Effect
                .GetConstantBufferByName("cbEmitData").AsConstantBuffer();
            ffBuffer.SetConstantBuffer(countManager.EmitDataBuffer);
        }

        /// <summary>
        /// When the handler is IndirectParticleCountManager, HandleUavResult copies this view's
        /// hidden counter into the emit record.
        /// </summary>
        public ParticleEmitterResult GetPositionCounter()
        {
            return ParticleEmitterResult.UnorderedView(dataStore.GetUnorderedView(ParticleAttribute.Position));
        }
    }
}
