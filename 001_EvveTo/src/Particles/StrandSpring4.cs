/*
 * Computes strand spring forces in ForceAccumulator mode, using the property set of StrandSpring.
 * DoApply binds Velocity for reading and Force for writing. It sets the velocity multiplier, rest
 * length, stiffness, damping and iteration count, then runs pass 0 of "StrandSpring4". Unlike the
 * other behaviours here, it dispatches StrandCount thread groups directly instead of calling
 * DispatchAll. HasSelectionSupport is false.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class StrandSpring4: AbstractParticleBehaviour<StrandSpring.Props>
    {
        protected override string ShaderName
        {
            get { return "StrandSpring4"; }
        }

        public override BehaviourMode Mode
        {
            get {   return BehaviourMode.ForceAccumulator; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public StrandSpring4() : base()
        {
            this.Properties = new StrandSpring.Props();
        }

        protected override bool HasSelectionSupport
        {
            // Selection is not supported, so no selection variant of the effect is involved.
            get { return false; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.Velocity);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);
            

            shader.SetBySemantic("VELOCITYMUL", this.Properties.VelocityMul);
            shader.SetBySemantic("RESTLENGTH", this.Properties.RestLength);
            shader.SetBySemantic("STIFFNESS", this.Properties.Stiffness);
            shader.SetBySemantic("DAMPING", this.Properties.Damping);
            // The semantic name "INTERATIONS" is kept as spelled because it has to match the
            // effect.
            shader.SetBySemantic("INTERATIONS", this.Properties.IterationsCount);


            shader.ApplyPass(context, 0);
            // StrandCount groups in X, with one in Y and Z. The dispatch size depends on the
            // strand count, not the particle count.
            context.Context.Dispatch( this.Properties.StrandCount, 1, 1);
            context.CleanUpCS();
        }
    }
}
