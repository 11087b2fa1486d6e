/*
 * Follows the same binding and parameter flow as StrandSpring and reuses StrandSpring.Props, but
 * runs the StrandSpring8 shader. It reads InitialPosition and Position, writes Force, and
 * dispatches StrandCount groups along X. Selection is not supported.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class StrandSpring8 : AbstractParticleBehaviour<StrandSpring.Props>
    {
        protected override string ShaderName => "StrandSpring8";

        public override BehaviourMode Mode => BehaviourMode.ForceAccumulator;

        public override bool AllowRotate => false;

        public StrandSpring8()
        {
            // Because the property type is shared, defaults match StrandSpring: 32 strands and one
            // iteration.
            this.Properties = new StrandSpring.Props();
        }

        protected override bool HasSelectionSupport => false;

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.ApplyCountBuffer(particleBindCache, shader);

            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition | ParticleAttribute.Position);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);

            shader.SetBySemantic("VELOCITYMUL", this.Properties.VelocityMul);
            shader.SetBySemantic("RESTLENGTH", this.Properties.RestLength);
            shader.SetBySemantic("STIFFNESS", this.Properties.Stiffness);
            shader.SetBySemantic("DAMPING", this.Properties.Damping);
            shader.SetBySemantic("INTERATIONS", this.Properties.IterationsCount);

            shader.ApplyPass(context);

            // Dispatch size comes from StrandCount, not from the particle count.
            context.Context.Dispatch(this.Properties.StrandCount, 1, 1);

            context.CleanUpCS();
        }
    }
}
