/*
 * Adds a spring force between particles before integration. The SpringPair effect reads Position
 * and Velocity and writes Force. Its parameter set and defaults match SpringOrigin's, but it uses
 * no InitialPosition. Its properties type is its own nested class, SpringOriginProperties, which
 * is separate from the one in SpringOrigin. No attribute check comes first, so every Apply binds
 * and dispatches.
 */
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class SpringPair : AbstractParticleBehaviour<SpringPair.SpringOriginProperties>
    {

        protected override string ShaderName
        {
            get { return "SpringPair"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }
        public SpringPair()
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
            // Position and Velocity are read together in one binding call.
            particles.BindForRead(particleBindCache, ParticleAttribute.Position | ParticleAttribute.Velocity);
            // Only Force is written; integration applies it later.
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);

            // The same five semantics are used as in SpringOrigin, set every Apply.
            shader.SetBySemantic("VELOCITYMUL", this.Properties.VelocityMul);
            shader.SetBySemantic("RESTLENGTH", this.Properties.RestLength);
            shader.SetBySemantic("STIFFNESS", this.Properties.Stiffness);
            shader.SetBySemantic("DAMPING", this.Properties.Damping);
            shader.SetBySemantic("MINIDISTANCE", this.Properties.MinDistance);

            shader.ApplyPass(context, 0);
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
