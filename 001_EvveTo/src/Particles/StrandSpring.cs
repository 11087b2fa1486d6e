/*
 * Force-accumulating spring behaviour over strands. It reads InitialPosition and Position, writes
 * Force, and passes the velocity multiplier, rest length, stiffness, damping and iteration count
 * to the StrandSpring shader. Unlike per-particle behaviours, it launches StrandCount thread
 * groups along X instead of calling DispatchAll. StrandSpring8 reuses this Props type.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using SQ = System.Linq.Enumerable;
using System.Xml.Serialization;

namespace EvveTo.Particles
{
    public class StrandSpring : AbstractParticleBehaviour<StrandSpring.Props>
    {
        protected override string ShaderName => "StrandSpring";

        public override BehaviourMode Mode => BehaviourMode.ForceAccumulator;

        public override bool AllowRotate => false;

        public class Props : ParticleBehaviourProperties
        {
            /// <summary>
            /// Used directly as the X group count in Dispatch; 0 dispatches no groups.
            /// </summary>
            public int StrandCount { get; set; }

            public int IterationsCount { get; set; }

            public float VelocityMul { get; set; }

            public float RestLength { get; set; }

            public float Stiffness { get; set; }

            public float Damping { get; set; }

            public Props()
            {
                this.StrandCount = 32;
                this.VelocityMul = 1.0f;
                this.RestLength = 1.0f;
                this.Stiffness = 1.0f;
                this.Damping = 0.5f;
                this.IterationsCount = 1;
            }
        }

        public StrandSpring()
        {
            this.Properties = new Props();
        }

        /// <summary>
        /// Selection is not supported, so no selection cache is needed.
        /// </summary>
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

            // Every variable and binding is set before the pass is applied.
            shader.ApplyPass(context);

            // Dispatches StrandCount×1×1 groups rather than going through particles.DispatchAll;
            // for example, the default 32 gives 32 groups.
            context.Context.Dispatch(this.Properties.StrandCount, 1, 1);

            context.CleanUpCS();
        }
    }
}
