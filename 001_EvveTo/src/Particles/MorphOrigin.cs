/*
 * Blends each particle's position toward its initial position after integration, using a lerp
 * amount passed to the shader in one compute dispatch. InitialPosition is bound for reading and
 * Position for writing. The amount is set by semantic on every call, with no cached handles.
 */
using SeldaVik.Core.Attributes;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class MorphOrigin : AbstractParticleBehaviour<MorphOrigin.MorphOriginProperties>
    {

        protected override string ShaderName
        {
            get { return "MorphOrigin"; }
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

        public MorphOrigin()
        {
            Properties = new MorphOriginProperties { };
        }

        public class MorphOriginProperties : ParticleBehaviourProperties
        {
            public float LerpAmount { get; set; }
            public MorphOriginProperties()
            {
                // The default is 0.0; the value is uploaded unchanged as LERPVALUE, with no
                // clamping on the CPU side.
                LerpAmount = 0.0f;
            }
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Only InitialPosition and Position are bound; Velocity and Force are not bound here.
            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition);
            particles.ApplyCountBuffer(particleBindCache, shader);

            particles.BindForWrite(particleBindCache, ParticleAttribute.Position);

            shader.SetBySemantic("LERPVALUE", Properties.LerpAmount);

            shader.ApplyPass(context,0);
            particles.DispatchAll(context);

            context.CleanUpCS();

        }
    }
}
