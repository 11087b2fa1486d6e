/*
 * Adds a spring force pulling each particle toward its initial position, before integration. The
 * SpringOrigin effect reads InitialPosition, Position and Velocity and writes Force. Its
 * parameters are a velocity multiplier, rest length, stiffness, damping and a minimum distance. No
 * attribute or texture check comes first, so every Apply binds and dispatches. Rotation is not
 * supported.
 */
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class SpringOrigin : AbstractParticleBehaviour<SpringOrigin.SpringOriginProperties>
    {

        protected override string ShaderName
        {
            get { return "SpringOrigin"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }
        public SpringOrigin()
            : base()
        {
            this.Properties = new SpringOriginProperties();
        }

        protected override bool HasSelectionSupport
        {
            get
            {
                return true;
            }
        }
        protected override void DoApply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext particles, FeralTic.DX11.EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.ApplyCountBuffer(particleBindCache, shader);
            // The three read flags are combined so all three buffers are bound in one call.
            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition | ParticleAttribute.Position | ParticleAttribute.Velocity);
            // Only Force is written; integration later turns it into motion.
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);

            // All five values are set every Apply, so property changes take effect on the next
            // frame.
            shader.SetBySemantic("VELOCITYMUL", this.Properties.VelocityMul);
            shader.SetBySemantic("RESTLENGTH", this.Properties.RestLength);
            shader.SetBySemantic("STIFFNESS", this.Properties.Stiffness);
            shader.SetBySemantic("DAMPING", this.Properties.Damping);
            shader.SetBySemantic("MINIDISTANCE", this.Properties.MinDistance);

            shader.ApplyPass(context, 0);
            // Pass 0, then DispatchAll over all particles, with 64 passed as its group argument.
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared so that later stages can use the Force buffer.
            context.CleanUpCS();

        }
        public class SpringOriginProperties : ParticleBehaviourProperties
        {
            public float VelocityMul
            {
                get;
                set;
            }
            public float RestLength
            {
                get;
                set;
            }

            public float Stiffness
            {
                get;
                set;
            }
            public float Damping
            {
                get;
                set;
            }
            public float MinDistance
            {
                get;
                set;
            }

            /// <summary>
            /// Defaults: VelocityMul 1, RestLength 1, MinDistance 0.01, Stiffness 1, Damping 0.5.
            /// </summary>
            public SpringOriginProperties()
                : base()
            {
                VelocityMul = 1;
                RestLength = 1.0f;
                MinDistance = 0.01f;
                Stiffness = 1.0f;
                Damping = 0.5f;
            }
        }
    }
}
