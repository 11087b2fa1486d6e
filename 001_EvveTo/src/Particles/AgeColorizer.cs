/*
 * Recolours particles by age after integration. The AgeColorizer compute effect reads Age, samples
 * the Curve texture at a rate set by Speed, and writes Color. DoApply returns without dispatching
 * unless the particles have both Color and Age and a Curve is set. When the context has a
 * selector, the base class passes the selection build and its cache.
 */
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;

using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class AgeColorizer : AbstractParticleBehaviour<AgeColorizer.AgeColorProperties>
    {

        protected override string ShaderName
        {
            get { return "AgeColorizer"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }


        public AgeColorizer()
            : base()
        {
            this.Properties = new AgeColorProperties();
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

            // Color is written and Age is read, so both must exist.
            if (!particles.CheckRequirements(ParticleAttribute.Color, ParticleAttribute.Age))
                return;

            // Curve has no default, so a freshly built behaviour stays idle until one is assigned.
            if(this.Properties.Curve == null)
                return;

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.Age);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Color, false);

            // The texture and speed are set on the instance passed in, so they land on the
            // selection build when one is in use.
            shader.SetBySemantic("COLORTEXTURE", this.Properties.Curve.ShaderView);
            shader.SetBySemantic("AGESPEED", this.Properties.Speed);

            shader.ApplyPass(context, 0);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared after the dispatch so later stages can use the Color
            // buffer.
            context.CleanUpCS();
        }
        public class AgeColorProperties : ParticleBehaviourProperties
        {
            
            public float Speed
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

            public AgeColorProperties()
                : base()
            {
                // Only Speed gets a default; Curve stays null.
                this.Speed = 1.0f;
            }
        }
    }
}
