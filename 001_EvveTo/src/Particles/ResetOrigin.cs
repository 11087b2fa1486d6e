/*
 * Writes the InitialPosition attribute in the post-integrate stage from a buffer supplied from
 * outside, through the BufferOrigin shader's NEWORIGINBUFFER variable. The caller assigns
 * TargetBuffer. Two variable caches, plain and selection, are built in OnInitialize, and one is
 * chosen on each apply by whether a selector is active.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class ResetOrigin : AbstractParticleBehaviour<ResetOrigin.ResetOriginProperties>
    {
        private ShaderVariableCache shaderCache;
        private ShaderVariableCache selectionShaderCache;

        /// <summary>
        /// This is set from outside, and while it is null DoApply does nothing.
        /// </summary>
        public ShaderResourceView TargetBuffer;

        protected override string ShaderName
        {
            get { return "BufferOrigin"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        protected override void OnInitialize()
        {
            this.shaderCache = this.GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            this.selectionShaderCache = this.GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));

        }

        public ResetOrigin()
        {
            this.Properties = new ResetOriginProperties();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        private class ShaderVariableCache
        {
            public EffectShaderResourceVariable Buffer;
            public ShaderVariableCache(EffectInstance e)
            {
                this.Buffer = e.GetVariableBySemantic("NEWORIGINBUFFER").AsShaderResource();
            }
        }

        protected override void DoApply(RenderContext context,
            ParticleBehaviourContext particles,
            EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {

            // Returning before any binding means no attribute is written and nothing is dispatched
            // this frame.
            if (this.TargetBuffer == null) return;


            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.InitialPosition);

            var cache = particles.HasSelector ? this.selectionShaderCache : this.shaderCache;


            // The view is bound as given, and this class never disposes it.
            cache.Buffer.SetResource(this.TargetBuffer);
            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        public class ResetOriginProperties : ParticleBehaviourProperties
        {
            public ResetOriginProperties()
            {

            }
        }
    }


}
