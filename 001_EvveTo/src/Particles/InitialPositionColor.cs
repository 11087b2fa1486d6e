/*
 * Sets each particle's colour from its initial position after integration. The "ColorInitial"
 * effect receives a 2D scale and offset. DoApply reads InitialPosition, writes Color, sets
 * SCALEPOSITION and OFFSETPOSITION, and dispatches pass 0 over all particles.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class InitialPositionColor : AbstractParticleBehaviour<InitialPositionColor.InitialPositionColorProperties>
    {
        protected override string ShaderName
        {
            get { return "ColorInitial"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public class InitialPositionColorProperties : ParticleBehaviourProperties
        {
            public SharpDX.Vector2 Scale{ get; set; }
            /// <summary>
            /// Offset is not set in the constructor and starts at the zero vector. Scale starts at
            /// (1, 1).
            /// </summary>
            public SharpDX.Vector2 Offset{ get; set; }
            public InitialPositionColorProperties() : base()
            {
                this.Scale = Vector2.One;
            }
  
        }

        public InitialPositionColor() : base()
        {
            this.Properties = new InitialPositionColorProperties();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Only the presence of Color decides whether the pass runs. Without it the method
            // returns before binding anything.
            if (!particles.HasAttribute(ParticleAttribute.Color)) return;
            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Color, false);
            // Scale and Offset are set as whole Vector2 values on every apply, so changes take
            // effect on the next frame.
            shader.SetBySemantic("SCALEPOSITION", this.Properties.Scale);
            shader.SetBySemantic("OFFSETPOSITION", this.Properties.Offset);
            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }
    }
}
