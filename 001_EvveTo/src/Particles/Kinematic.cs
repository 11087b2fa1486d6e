/*
 * Writes particle velocity after integration from a scale factor and a matrix supplied by the
 * caller, in the "Kinematic" effect. DoApply binds Velocity for writing, sets VELOCITYSCALE and
 * OFFSETRANSFORM, and dispatches pass 0 over all particles. It checks for no attribute first.
 */
using FeralTic.DX11;
using SharpDX;
using SeldaVik.Core.Attributes;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class Kinematic : AbstractParticleBehaviour<Kinematic.Props>
    {
        protected override string ShaderName
        {
            get { return "Kinematic"; }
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

        public Kinematic()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // No attribute is bound for reading and nothing is checked, so the pass runs every
            // frame in which the behaviour is applied.
            particles.BindForWrite(particleBindCache, ParticleAttribute.Velocity, false);
            particles.ApplyCountBuffer(particleBindCache, shader);
            shader.SetBySemantic("VELOCITYSCALE", this.Properties.Amount);
            shader.SetBySemantic("OFFSETRANSFORM", this.Properties.Transform);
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
            public SharpDX.Matrix Transform { get; set; }
            public Props()
            {
                // Amount defaults to 1.
                this.Amount = 1;
            }
        }
        #endregion
    }
}
