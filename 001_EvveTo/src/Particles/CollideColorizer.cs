/*
 * Writes particle Color from CollisionData after integration through the CollideColorizer compute
 * effect. It sets no effect variables of its own, and its Props class adds nothing to the base
 * properties. DoApply returns without dispatching unless both attributes are present.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System.ComponentModel.Composition;
using FeralTic.DX11.Resources;
namespace EvveTo.Particles
{    
    public class CollideColorizer : AbstractParticleBehaviour<CollideColorizer.Props>
    {

        protected override string ShaderName
        {
            get { return "CollideColorizer"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public CollideColorizer()
            : base()
        {
            this.Properties = new Props();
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
            // CollisionData is read and Color is written, so both must exist.
            if (!particles.CheckRequirements(ParticleAttribute.Color, ParticleAttribute.CollisionData))
                return;

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForRead(particleBindCache, ParticleAttribute.CollisionData);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Color, false);

            // No variables are set, so the pass runs with whatever defaults the effect holds.
            shader.ApplyPass(context, 0);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared so that later stages can use the Color buffer.
            context.CleanUpCS();
        }
        public class Props : ParticleBehaviourProperties
        {
            public Props()
                : base()
            {
            }
        }
    }
}
