/*
 * Adds a noise-driven term to each particle in the force accumulation stage. The NoiseForce shader
 * reads positions and writes either Force or, when Rotate is set, Rotation. Curl strength,
 * frequency and offset are passed by variable name on each apply.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class NoiseForce : AbstractParticleBehaviour<NoiseForce.NoiseForceProperties>
    {
        protected override string ShaderName
        {
            get { return "NoiseForce"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        public override bool AllowRotate
        {
            get { return true; }
        }
        public NoiseForce()
        {
            this.Properties = new NoiseForceProperties();

        }
        protected override bool HasSelectionSupport
        {
            get { return true; }
        }
        protected override void DoApply(RenderContext context,
           ParticleBehaviourContext particles,
           EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.Position);
            // The attribute that gets written depends on Rotate, so the same shader output lands
            // in either rotation or force.
            particles.BindForWrite(particleBindCache, this.Rotate ? ParticleAttribute.Rotation : ParticleAttribute.Force);

            // These strings must match the shader's variable names exactly, including their
            // spelling.
            shader.SetByName("CurlStrength", this.Properties.CurlStrength);
            shader.SetByName("NoiseFreqeuency", this.Properties.NoiseFreqeuency);
            shader.SetByName("NoiseOffset", this.Properties.NoiseOffset);
            shader.ApplyPass(context, 0);

            particles.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        public class NoiseForceProperties : ParticleBehaviourProperties
        {
            public Vector3 CurlStrength { get; set; }
            public Vector3 NoiseFreqeuency { get; set; }
            public Vector3 NoiseOffset { get; set; }
            /// <summary>
            /// Frequency defaults to 1 on each axis, while curl strength and offset stay zero.
            /// </summary>
            public NoiseForceProperties()
            {
                this.NoiseFreqeuency = new Vector3(1);

            }

        }
    }
}
