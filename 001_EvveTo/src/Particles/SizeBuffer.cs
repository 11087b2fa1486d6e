/*
 * Overwrites particle sizes after integration from a structured buffer that a caller assigns to
 * NewSizeBuffer. DoApply requires the Size attribute and a non-null buffer, then binds Size for
 * writing. It picks the plain or selection variable cache by HasSelector and sets the buffer view
 * and element count. Then it applies the default pass over all particles.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class SizeBuffer : AbstractParticleBehaviour<SizeBuffer.SizeProperties>
    {
        /// <summary>
        /// NewSizeBuffer is a public field set from outside. This class never creates or disposes
        /// it.
        /// </summary>
        public DX11StructuredBuffer NewSizeBuffer;

        private SizeBuffer.ShaderVariableCache shaderCache;
        private SizeBuffer.ShaderVariableCache selectionShaderCache;

        #region Public 

        protected override string ShaderName
        {
            get { return "SizeBuffer"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        /// <summary>
        /// SizeProperties adds nothing to the base properties.
        /// </summary>
        public class SizeProperties : ParticleBehaviourProperties
        { 
        
        }

        public SizeBuffer() : base()
        {
            this.Properties = new SizeProperties();
        }



        /// <summary>
        /// Looks up the buffer and count variables once for each effect variant so that DoApply can
        /// set them without repeated semantic lookups.
        /// </summary>
        protected override void OnInitialize()
        {
            this.shaderCache = this.GetCache<ShaderVariableCache>((e) => new ShaderVariableCache(e));
            this.selectionShaderCache = this.GetSelectionCache<ShaderVariableCache>((e) => new ShaderVariableCache(e));
        }
        protected override bool HasSelectionSupport
        {
            get { return true; }
        }
        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
           // Returns when particles have no Size attribute or no buffer is assigned. Sizes then
           // stay as they were.
           if (!particles.HasAttribute(ParticleAttribute.Size) || this.NewSizeBuffer == null) return;

           particles.ApplyCountBuffer(particleBindCache, shader);
           particles.BindForWrite(particleBindCache, ParticleAttribute.Size, false);

           // The variables must be set on the cache of the variant being run, whether selection or
           // plain.
           var cache = particles.HasSelector ? this.selectionShaderCache : this.shaderCache;
           cache.Buffer.SetResource(this.NewSizeBuffer.ShaderView);
           // The element count is sent with the buffer, so the shader receives the buffer's own
           // length, which can differ from the particle count.
           cache.Count.Set(this.NewSizeBuffer.ElementCount);

           this.DefaultPass.Apply(context.Context);
           particles.DispatchAll(context, 64);
           context.CleanUpCS();
        }
        private class ShaderVariableCache
        {
           public EffectScalarVariable Count;
           public EffectShaderResourceVariable Buffer;
           public ShaderVariableCache(EffectInstance e)
           {
               this.Count = e.GetVariableBySemantic("NEWSIZEBUFFERCOUNT").AsScalar();
               this.Buffer = e.GetVariableBySemantic("NEWSIZEBUFFER").AsShaderResource();
           }
        }
        #endregion
    }
}
