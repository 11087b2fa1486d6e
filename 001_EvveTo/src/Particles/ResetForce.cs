/*
 * Clears accumulated force before integration by running the "ForceReset" effect's default pass
 * over all particles. AllowRotate is true, and the inherited Rotate flag chooses whether
 * RotationForce or Force is bound for writing.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class ResetForce : AbstractParticleBehaviour<ResetForce.Props>
    {
        protected override string ShaderName
        {
            get { return "ForceReset"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PreIntegrate; }
        }

        public override bool AllowRotate
        {
            get {  return true; }
        }

        public ResetForce()
            : base()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Only one of the two attributes is reset per instance. With Rotate set, the linear
            // Force is left as it was.
            if (this.Rotate)
            {
                particles.BindForWrite(particleBindCache, ParticleAttribute.RotationForce, false);
            }
            else
            {
                particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);
            }
            particles.ApplyCountBuffer(particleBindCache, shader);
            // No variables are set, so the pass needs only the bound attribute and the count
            // buffer.
            this.DefaultPass.Apply(context.Context);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }

        public class Props : ParticleBehaviourProperties
        {
           

            /// <summary>
            /// The properties carry no settings of their own beyond the base class.
            /// </summary>
            public Props()
                : base()
            {

            }
        }
    }
}
