/*
 * Accumulates a constraint force from a 3D distance volume. Each particle's position is read and a
 * force is written, using a transform, epsilon, stiffness, offset, unsigned flag and maximum
 * distance. DoApply does nothing until DistanceVolume is assigned. It then binds Position for
 * reading and Force for writing, pushes all settings to the "SdfConstraint" effect, and dispatches
 * pass 0 over all particles. It runs in ForceAccumulator mode, unlike the pre- and post-integrate
 * behaviours.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class SdfConstraint : AbstractParticleBehaviour<SdfConstraint.Props>
    {
        protected override string ShaderName
        {
            get { return "SdfConstraint"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        #region Public 

        public SdfConstraint()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // A null DistanceVolume returns before any binding, so no force is added.
            if (this.Properties.DistanceVolume == null) return;


            particles.ApplyCountBuffer(particleBindCache, shader);

            particles.BindForRead(particleBindCache, ParticleAttribute.Position);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);

            // The volume is bound through its ShaderView. The SdfTransform set next is passed as
            // given.
            shader.SetBySemantic("DISTANCEVOLUME", this.Properties.DistanceVolume.ShaderView);

            shader.SetBySemantic("SDFTRANSFORM", this.Properties.SdfTransform);
            shader.SetBySemantic("EPSILON", this.Properties.Epsilon);
            shader.SetBySemantic("STIFFNESS", this.Properties.Stiffness);
            shader.SetBySemantic("DISTANCEOFFSET", this.Properties.DistanceOffset);
            // Unsigned is a bool set on the USEUNSIGNED semantic. It defaults to false because the
            // constructor leaves it unset.
            shader.SetBySemantic("USEUNSIGNED", this.Properties.Unsigned);
            shader.SetBySemantic("MAXDISTANCE", this.Properties.Maxdistance);

            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }
        #endregion
        #region Props 
        public class Props : ParticleBehaviourProperties
        {
            public float Epsilon { get; set; }
            public float Stiffness { get; set; }
            public float DistanceOffset { get; set; }
            public bool Unsigned { get; set; }
            public float Maxdistance { get; set; }
            [SeldaVik.Core.Attributes.Ignore]
            public SharpDX.Matrix SdfTransform { get; set; }
            [SeldaVik.Core.Attributes.Ignore]
            public FeralTic.DX11.IDxTexture3D DistanceVolume { get; set; }
            public Props()
            {
                // Defaults are Epsilon 0.001 and Stiffness 3000. Maxdistance is explicitly 0.
                // DistanceOffset is left at 0.
                this.Epsilon = 0.001f;
                this.Stiffness = 3000f;
                this.Maxdistance = 0;
            }
        }
        #endregion
    }
}
