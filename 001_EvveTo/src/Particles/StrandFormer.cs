/*
 * Post-integrate behaviour that binds InitialPosition and Position for write and runs the
 * StrandFormer pass over all particles. It passes Amount as VELOCITYSCALE and Transform as
 * OFFSETRANSFORM. Selection is supported and rotation is not. No attribute buffer is bound for
 * read.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using System.Xml.Serialization;
namespace EvveTo.Particles
{
    public class StrandFormer : AbstractParticleBehaviour<StrandFormer.Props>
    {
        protected override string ShaderName => "StrandFormer";

        public override BehaviourMode Mode => BehaviourMode.PostIntegrate;

        public override bool AllowRotate => false;

        public class Props : ParticleBehaviourProperties
        {
            public float Amount { get; set; }

            [SeldaVik.Core.Attributes.Ignore]
            public Matrix Transform { get; set; }

            public Props()
            {
                // Amount defaults to 1. Transform is not set here, so it keeps the Matrix struct
                // default until assigned.
                this.Amount = 1;
            }
        }

        public StrandFormer()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport => true;

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.BindForWrite(particleBindCache, ParticleAttribute.InitialPosition | ParticleAttribute.Position, false);
            particles.ApplyCountBuffer(particleBindCache, shader);

            shader.SetBySemantic("VELOCITYSCALE", this.Properties.Amount);
            shader.SetBySemantic("OFFSETRANSFORM", this.Properties.Transform);

            // The bindings and both variables are set before ApplyPass so the pass sees them.
            shader.ApplyPass(context);

            particles.DispatchAll(context);
            context.CleanUpCS();
        }
    }
}
