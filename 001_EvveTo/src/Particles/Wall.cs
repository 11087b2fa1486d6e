/*
 * Applies a force from a boundary, defined by a radius and a stiffness, to each particle, reading
 * positions and writing forces in one compute dispatch. Both parameters are set by semantic on
 * every call. There are no cached handles and no separate selection cache, and Rotate is not
 * consulted.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class Wall : AbstractParticleBehaviour<Wall.WallProperties>
    {
        protected override string ShaderName
        {
            get { return "Wall"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }


        public override bool AllowRotate
        {
            get { return false; }
        }

        public Wall()
        {
            Properties = new WallProperties { };
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }


        public class WallProperties : ParticleBehaviourProperties
        {
            public float Radius { get; set; }
            public float Stiffness { get; set; }
            public WallProperties()
            {
                Radius = 1f;
                // The default stiffness is 3000 against a radius of 1, and both are uploaded
                // unchanged as STIFFNESS and RADIUS.
                Stiffness = 3000f;

            }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.ApplyCountBuffer(particleBindCache, shader);

            particles.BindForRead(particleBindCache, ParticleAttribute.Position);
            // Only Force is written, so this behaviour adds to forces and never moves positions
            // directly.
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force);

            shader.SetBySemantic("STIFFNESS", Properties.Stiffness);
            shader.SetBySemantic("RADIUS", Properties.Radius);

            // Pass 0 of the effect is applied before the dispatch, after both values have been
            // set.
            shader.ApplyPass(context,0);
            particles.DispatchAll(context);

            context.CleanUpCS();

        }
    }


}
