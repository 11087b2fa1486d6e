/*
 * Runs the registered emitters once per frame in registration order. It first resets the per-frame
 * count, then calls each emitter's optional UpdateProperties and Emit in turn, and routes every
 * result to the result handler. Afterwards, if the store holds an Age attribute, it runs the
 * AgeResetter shader over this frame's emitted particles through an indirect dispatch.
 */
using System.Collections.Generic;
using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class ParticleEmitterHandler
    {
        private EffectInstance resetAge;
        /// <summary>
        /// Duplicates are allowed; UnRegisterEmitter removes only the first match.
        /// </summary>
        private List<IParticleEmitterObject> emmitters = new List<IParticleEmitterObject>();
        private readonly ParticleEffectBinderCache binderCache;
        /// <summary>
        /// Pass 0 of the AgeResetter effect, fetched once and reapplied on each frame.
        /// </summary>
        private EffectPass effectPass;

        public ParticleEmitterHandler(RenderDevice device, IEffectManager shaderManager)
        {
            var elm = new ShaderElement("particles.compute", "AgeResetter");
            resetAge = shaderManager.GetInstance(device, elm);
            binderCache = new ParticleEffectBinderCache(resetAge);
            effectPass = resetAge.GetPass(0);
        }
        
        public void RegisterEmitter(IParticleEmitterObject emitter)
        {
            emmitters.Add(emitter);
        }

        public void UnRegisterEmitter(IParticleEmitterObject emitter)
        {
            emmitters.Remove(emitter);
        }

        public void ProcessEmitters(RenderContext context, IParticleEmitterResultHandler resultHandler, IParticleCountManager countManager, ParticleEmitterContext emitterContext)
        {
            // Must run before any emitter so that the emit results of this frame accumulate from a
            // fresh per-frame count.
            countManager.ResetFrame(context);
            for (int i = 0; i < emmitters.Count; i++)
            {
                var emitter = emmitters[i];
                
                if (emitter.UpdateProperties != null)
                {
                    emitter.UpdateProperties();
                }
                var result = emitter.Emit(context, emitterContext);
                result.Handle(context, resultHandler);
            }

            // Runs after all results are handled, so the this-frame dispatch covers every
            // emitter's particles.
            if (emitterContext.HasAttribute(ParticleAttribute.Age))
            {
                emitterContext.BindForWrite(binderCache, ParticleAttribute.Age);
                binderCache.BindCountBuffer(countManager.EmitDataBuffer);
                effectPass.Apply(context.Context);
                countManager.DispatchThisFrameEmit(context, 64);
                context.CleanUpCS();
            }
        }
    }
}
