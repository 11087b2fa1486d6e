/*
 * Adds an age-scaled gravity force before integration. The AgeGravity effect reads Age, samples
 * the Curve texture at a rate set by Speed, and writes Gravity times delta time into Force, or
 * into RotationForce when Rotate is on. Unlike the Brownian behaviour it binds no velocity buffer.
 * DoApply does nothing until a Curve is set and the particles carry Age.
 */
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class AgeGravity : AbstractParticleBehaviour<AgeGravity.AgeGravityProperties>
    {

        protected override string ShaderName
        {
            get { return "AgeGravity"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        public override bool AllowRotate
        {
            get { return true; }
        }

        public AgeGravity()
            : base()
        {
            this.Properties = new AgeGravityProperties();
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
            // Only Age is checked; the written force buffer is bound without a requirement test.
            if (this.Properties.Curve == null || !particles.HasAttribute(ParticleAttribute.Age))
                return;

            // The technique is selected on whichever instance was passed in, plain or selection.
            shader.SelectTechnique("ApplyAccumulate");

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.Age);
            // Rotate is true only when both AllowRotate here and Properties.AllowRotate are true,
            // so the rotational buffer is used only when both allow it.
            particles.BindForWrite(particleBindCache, Rotate ? ParticleAttribute.RotationForce : ParticleAttribute.Force, false);

            shader.SetBySemantic("COLORTEXTURE", this.Properties.Curve.ShaderView);
            shader.SetBySemantic("AGESPEED", this.Properties.Speed);
            shader.SetBySemantic("GRAVITY", this.Properties.Gravity);
            // Delta time is passed every frame so the applied force scales with frame length.
            shader.SetBySemantic("DELTATIME", particles.DeltaTime);
           

            shader.ApplyPass(context, 0);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared after the dispatch so that later stages can use the
            // force buffer.
            context.CleanUpCS();
        }
        public class AgeGravityProperties : ParticleBehaviourProperties
        {
            public Vector3 Gravity
            {
                get;
                set;
            }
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
            public AgeGravityProperties()
                : base()
            {
                // Gravity defaults to a pull along negative Y of magnitude 0.098.
                Gravity = new Vector3(0, -0.098f, 0);
                this.Speed = 1.0f;
            }
        }
    }
}
