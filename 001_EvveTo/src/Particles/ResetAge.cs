/*
 * Runs the ResetAge compute shader right after emission, writing the Age attribute. It has no
 * parameters, and it calls DispatchFrame where the other behaviours here call DispatchAll.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace EvveTo.Particles
{
    public class ResetAge : AbstractParticleBehaviour<ResetAge.Props>
    {
        protected override string ShaderName
        {
            get { return "ResetAge"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostEmit; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }
        public ResetAge()
        {
            this.Properties = new Props();
        }
        protected override bool HasSelectionSupport
        {
            get { return true; }
        }
        protected override void DoApply(RenderContext context,
            ParticleBehaviourContext particles,
            EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // No attribute is bound for reading; only Age and the count buffer are bound.
            particles.BindForWrite(particleBindCache, ParticleAttribute.Age);
            particles.ApplyCountBuffer(particleBindCache, shader);
            shader.ApplyPass(context, 0);

            particles.DispatchFrame(context, 64);

            context.CleanUpCS();
        }

        public class Props : ParticleBehaviourProperties
        {
            public Props()
            {

            }
        }
    }
}
