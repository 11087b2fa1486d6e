/*
 * Force-accumulating behaviour that pushes particles relative to a sphere. It reads Position,
 * writes Force, and sends the sphere's centre, radius, stiffness and a sign to the shader. There
 * are two variable caches, one from GetCache and one from GetSelectionCache. DoApply chooses
 * between them by whether the particle context has a selector. Inside flips the sign from +1 to
 * -1.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class SphereConstraint : AbstractParticleBehaviour<SphereConstraint.Props>
    {
        /// <summary>
        /// Variables used when no selector is active.
        /// </summary>
        private ShaderVariableCache shaderCache;

        /// <summary>
        /// Variables used when the particle context has a selector.
        /// </summary>
        private ShaderVariableCache selectionShaderCache;

        protected override string ShaderName => "SphereConstraint";

        public override BehaviourMode Mode => BehaviourMode.ForceAccumulator;

        public override bool AllowRotate => false;

        public class Props : ParticleBehaviourProperties
        {
            public Vector3 Position { get; set; }

            public float Radius { get; set; }

            public float Stiffness { get; set; }

            public bool Inside { get; set; }

            public Props()
            {
                this.Radius = 1.0f;
                // The default stiffness of 3000 and radius of 1 are sent unchanged to STIFFNESS
                // and SPHERERADIUS.
                this.Stiffness = 3000;
                this.Inside = false;
            }
        }

        private class ShaderVariableCache
        {
            public EffectScalarVariable Stiffness;

            public EffectScalarVariable SphereRadius;

            public EffectVectorVariable SpherePosition;

            public EffectScalarVariable Sign;

            public ShaderVariableCache(EffectInstance e)
            {
                this.Sign = e.GetVariableBySemantic("SIGN").AsScalar();
                this.Stiffness = e.GetVariableBySemantic("STIFFNESS").AsScalar();
                this.SphereRadius = e.GetVariableBySemantic("SPHERERADIUS").AsScalar();
                this.SpherePosition = e.GetVariableBySemantic("SPHEREPOSITION").AsVector();
            }
        }

        public SphereConstraint()
        {
            this.Properties = new Props();
        }

        protected override void OnInitialize()
        {
            // Both caches need the shader, so they are created here rather than in the
            // constructor.
            this.shaderCache = this.GetCache(f => new ShaderVariableCache(f));
            this.selectionShaderCache = this.GetSelectionCache(f => new ShaderVariableCache(f));
        }
        
        protected override bool HasSelectionSupport => true;

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.ApplyCountBuffer(particleBindCache, shader);

            particles.BindForRead(particleBindCache, ParticleAttribute.Position);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);

            // Values are written to whichever cache matches the selector state for this dispatch.
            var c = particles.HasSelector ? this.selectionShaderCache : this.shaderCache;

            c.Stiffness.Set(this.Properties.Stiffness);
            c.SphereRadius.Set(this.Properties.Radius);
            c.SpherePosition.Set(this.Properties.Position);
            // Inside = true sends -1.0 to SIGN; false sends 1.0.
            c.Sign.Set(this.Properties.Inside ? -1.0f : 1.0f);

            // Variables are set before DefaultPass.Apply so the pass commits them to the context.
            this.DefaultPass.Apply(context.Context);
            particles.DispatchAll(context);

            context.CleanUpCS();
        }
    }
}
