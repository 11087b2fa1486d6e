/*
 * Overwrites each particle's Position after integration from its InitialPosition, through the
 * MorphOriginTimer effect. The effect is driven by Time, MaxDistance and the Curve texture. The
 * only early exit is a missing Curve, so unlike the age behaviours it checks no attributes before
 * binding.
 */
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class MorphOriginCurve : AbstractParticleBehaviour<MorphOriginCurve.MorphOriginCurveProperties>
    {

        protected override string ShaderName
        {
            get { return "MorphOriginTimer"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }
        public MorphOriginCurve()
            : base()
        {
            this.Properties = new MorphOriginCurveProperties();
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
            // Curve has no default, so the behaviour stays idle until a texture is assigned.
            if (this.Properties.Curve == null)
                return;

            particles.ApplyCountBuffer(particleBindCache, shader);
            // InitialPosition is read and Position is written, so the result depends on the
            // initial data rather than on the current position.
            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Position, false);

            // Time and MaxDistance are set every Apply, so changes to the properties take effect
            // on the next frame.
            shader.SetBySemantic("TIME", this.Properties.Time);
            shader.SetBySemantic("MAXDIST", this.Properties.MaxDistance);
            shader.SetBySemantic("COLORTEXTURE", this.Properties.Curve.ShaderView);

            shader.ApplyPass(context, 0);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared so later stages can use the Position buffer.
            context.CleanUpCS();

        }
        public class MorphOriginCurveProperties : ParticleBehaviourProperties
        {
            public float Time
            {
                get;
                set;
            }
            public float MaxDistance
            {
                get;
                set;
            }
            [SeldaVik.Core.Attributes.Ignore]
            public DX11Texture1D Curve
            {
                get;
                set;
            }

            public MorphOriginCurveProperties()
                : base()
            {
                // Defaults: Time starts at 0 and MaxDistance at 100; Curve stays null.
                this.Time = 0;
                this.MaxDistance = 100;
            }
        }
    }
}
