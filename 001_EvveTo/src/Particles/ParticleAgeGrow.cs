/*
 * Grows particle Size from Age after integration through the GrowAge effect, scaled by AgeSpeed
 * and AgeStrength. It needs no texture, so the only early exit is a missing Size or Age attribute.
 * The shader values are set by semantic every Apply.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class ParticleAgeGrow : AbstractParticleBehaviour<ParticleAgeGrow.ParticleAgeGrowProperties>
    {

        protected override string ShaderName
        {
            get { return "GrowAge"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public ParticleAgeGrow()
        {
            this.Properties = new ParticleAgeGrowProperties();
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
            // Size is written and Age is read, so both must exist.
            if (!particles.CheckRequirements(ParticleAttribute.Size, ParticleAttribute.Age))
                return;

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.Age);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Size, false);

            // Set on the instance passed in, so the values reach the selection build when a
            // selector is present.
            shader.SetBySemantic("AGESPEED", this.Properties.AgeSpeed);
            shader.SetBySemantic("AGESTRENGTH", this.Properties.AgeStrength);
            shader.ApplyPass(context, 0);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared so that later stages can use the Size buffer.
            context.CleanUpCS();
        }
        public class ParticleAgeGrowProperties : ParticleBehaviourProperties
        {
            public float AgeSpeed
            {
                get;
                set;
            }
            public float AgeStrength
            {
                get;
                set;
            }

            public ParticleAgeGrowProperties()
                : base()
            {
                // Both factors default to 1.
                this.AgeSpeed = 1.0f;
                this.AgeStrength = 1.0f;
            }
        }
    }
}
