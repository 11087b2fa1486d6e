/*
 * Runs the AttractOrigin compute shader in the force accumulation stage, reading each particle's
 * initial position and writing its force. OnInitialize builds two caches of the shader's STRENGTH,
 * MINDISTANCE and MAXDISTANCE variables: one for the plain effect and one for the selection
 * variant. DoApply picks a cache according to whether a selector is active, sets the three
 * property values, applies the pass and dispatches over all particles.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
   public class AttractorInitial : AbstractParticleBehaviour<AttractorInitial.AttractorInitialProperties>
    {
        private ShaderVariableCache shaderCache;
        private ShaderVariableCache selectionShaderCache;


        protected override string ShaderName
        {
            get { return "AttractOrigin"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }
        public AttractorInitial()
        {
            this.Properties = new AttractorInitialProperties();
        }

        protected override void OnInitialize()
        {
            // Two caches are needed because the selection variant is a separate effect, and its
            // variable handles differ from those of the plain effect.
            this.shaderCache = GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            this.selectionShaderCache = GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        private class ShaderVariableCache
        {
            public EffectVectorVariable Strength;
            public EffectScalarVariable MinDistance;
            public EffectScalarVariable MaxDistance;
            public ShaderVariableCache(EffectInstance e)
            {
                this.Strength = e.GetVariableBySemantic("STRENGTH").AsVector();
                this.MinDistance = e.GetVariableBySemantic("MINDISTANCE").AsScalar();
                this.MaxDistance = e.GetVariableBySemantic("MAXDISTANCE").AsScalar();
            }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force);
            particles.ApplyCountBuffer(particleBindCache, shader);

            // Setting values on the other effect's cache would leave the active effect's variables
            // unchanged.
            var cache = particles.HasSelector ? this.selectionShaderCache : this.shaderCache;

            cache.Strength.Set(this.Properties.Strength);
            cache.MinDistance.Set(this.Properties.MinDistance);
            cache.MaxDistance.Set(this.Properties.MaxDistance);

            this.DefaultPass.Apply(context.Context);
            particles.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        public class AttractorInitialProperties : ParticleBehaviourProperties
        {
            public Vector3 Strength { get; set; }
            public float MinDistance { get; set; }
            public float MaxDistance { get; set; }

            /// <summary>
            /// Defaults are a strength of 0.1 on every axis and a MaxDistance of 50. MinDistance
            /// stays at its float default of 0.
            /// </summary>
            public AttractorInitialProperties()
            {
                this.Strength = new Vector3(0.1f);
                this.MaxDistance = 50;
            }
        }
    }
}
