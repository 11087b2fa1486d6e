/*
 * Base for GPU particle emitters. Initialize stores the device, loads the subclass's shader from
 * the "particles.compute.emitters" group and then calls OnInitialize, so ShaderInstance exists by
 * the time that hook runs. Emit forwards to DoEmit only while Properties.Enabled is true and
 * otherwise reports DidNotRun. Dispose releases the shader instance and then calls OnDispose.
 */
using FeralTic.DX11;
using System;
using System.Xml.Serialization;

namespace EvveTo.Particles
{
    public abstract class AbstractParticleEmitter<T> : IParticleEmitterObject where T : ParticleEmitterProperties
    {
        protected FeralTic.DX11.RenderDevice device;

        protected FeralTic.DX11.EffectInstance ShaderInstance { get; private set; }

        protected abstract string ShaderName { get; }

        public T Properties { get; set; }

        public Func<bool> UpdateProperties { get; set; }
        
        public void Initialize(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;

            var element = new ShaderElement("particles.compute.emitters", this.ShaderName);

            ShaderInstance = shaderManager.GetInstance(this.device, element);

            this.OnInitialize();
        }

        /// <summary>
        /// A disabled emitter returns DidNotRun without issuing any GPU work. Properties must be
        /// non-null for the Enabled check.
        /// </summary>
        public ParticleEmitterResult Emit(RenderContext renderContext, ParticleEmitterContext emitterContext)
        {
            if (this.Properties.Enabled)
            {
                return DoEmit(renderContext, emitterContext);
            }
            else
            {
                return ParticleEmitterResult.DidNotRun();
            }
        }
        
        /// <summary>
        /// Implementations return DidNotRun when they skip, or a result describing what they
        /// emitted.
        /// </summary>
        protected abstract ParticleEmitterResult DoEmit(RenderContext renderContext, ParticleEmitterContext emitterContext);

        protected virtual void OnInitialize()
        { }
        
        public void Dispose()
        {
            ShaderInstance?.Dispose();

            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
