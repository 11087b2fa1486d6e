/*
 * Computes a force for each particle from its age, looking the value up in a 1D curve texture
 * before integration. DoApply binds the particle count, reads Age and writes Force. It hands the
 * curve's shader view and AgeSpeed to the "AgeGlobalForce" effect, runs pass 0 over all particles
 * with 64 passed to DispatchAll, and then calls CleanUpCS.
 */
using FeralTic.DX11;
using SharpDX;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SeldaVik.Core.Attributes;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class AgeForceCurve : AbstractParticleBehaviour<AgeForceCurve.Props>
    {
        #region Props 
        public class Props : ParticleBehaviourProperties
        {
            public float AgeSpeed{ get; set; }
            /// <summary>
            /// Curve has no default and stays null until a caller assigns it, so the pass is
            /// skipped until then.
            /// </summary>
            [Ignore]
            public DX11Texture1D Curve { get;set; }
            public Props()
            {
                this.AgeSpeed = 1.0f;
            }
        }
        #endregion
        #region Internal 

        protected override string ShaderName
        {
            get { return "AgeGlobalForce"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PreIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public AgeForceCurve() : base()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Returns before any binding when the particles lack Age or no curve is set, so Force
            // keeps whatever earlier behaviours wrote into it.
            if (!particles.CheckRequirements(ParticleAttribute.Age) || this.Properties.Curve == null) return;

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.Age);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);

            shader.SetBySemantic("COLORTEXTURE", this.Properties.Curve.ShaderView);
            // AgeSpeed defaults to 1, which passes age to the shader unscaled.
            shader.SetBySemantic("AGESPEED", this.Properties.AgeSpeed);


            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }
      

        #endregion
    }
}
