/*
 * Writes velocity after integration from each particle's MiscID and a morph buffer supplied by the
 * caller. DoApply requires MiscID and a non-null MorphBuffer. It binds MiscID for reading and
 * Velocity for writing, then sets VELOCITYSCALE and the buffer's shader view on the
 * "KinematicMiscID" effect. Finally it dispatches pass 0 over all particles.
 */
using FeralTic.DX11;
using SeldaVik.Core.Attributes;

namespace EvveTo.Particles
{
    public class KinematicMiscID: AbstractParticleBehaviour<KinematicMiscID.Props>
    {
        protected override string ShaderName
        {
            get { return "KinematicMiscID"; }
        }

        public override BehaviourMode Mode
        {
            get
            {
                return BehaviourMode.PostIntegrate;
            }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        #region Public 

        public KinematicMiscID()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Both conditions must hold. A missing MiscID attribute or an unassigned MorphBuffer
            // skips the whole pass, so Velocity is left untouched.
            if (!particles.CheckRequirements(ParticleAttribute.MiscID) || this.Properties.MorphBuffer == null) return;

            particles.BindForRead(particleBindCache, ParticleAttribute.MiscID);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Velocity, false);

            particles.ApplyCountBuffer(particleBindCache, shader);

            shader.SetBySemantic("VELOCITYSCALE", this.Properties.Amount);
            // Only the buffer's ShaderView is used here. Its element count is not passed to the
            // shader.
            shader.SetBySemantic("MORPHPOSITIONBUFFER", this.Properties.MorphBuffer.ShaderView);

            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }
        #endregion
        #region Props 
        public class Props : ParticleBehaviourProperties
        {
            public float Amount { get; set; }

            [Ignore]
            public IDxShaderResource MorphBuffer { get; set; }
            public Props()
            {
                this.Amount = 1;
            }
        }
        #endregion
    }
}
