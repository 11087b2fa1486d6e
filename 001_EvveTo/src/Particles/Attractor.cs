/*
 * Adds an attraction force to each particle in one compute dispatch. The position, radius,
 * strength and power from the properties are uploaded to the shader, particle positions are bound
 * for reading and the Force buffer for writing, and the dispatch covers all particles. Two caches
 * of shader variable handles are built in OnInitialize, one for the plain effect and one for the
 * selection effect, and DoApply picks between them by whether the particle set has a selector.
 * Both cache fields are assigned only in OnInitialize, so it has to run before DoApply.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SeldaVik.Core.Attributes;

namespace EvveTo.Particles
{
    public class Attractor : AbstractParticleBehaviour<Attractor.AttractorProperties>
    {


        #region variable cache

        /// <summary>
        /// Handles into the effect used when no selector is active.
        /// </summary>
        ShaderVariableCache shaderCache;
        ShaderVariableCache selectionShaderCache;
        /// <summary>
        /// Looks up each shader variable by semantic once, so each DoApply call sets values through
        /// stored handles instead of searching the effect again.
        /// </summary>
        private class ShaderVariableCache
        {
            public EffectVectorVariable Attractor;
            public EffectVectorVariable Force;
            public EffectScalarVariable Power;

            public ShaderVariableCache(EffectInstance e)
            {
                Attractor = e.GetVariableBySemantic("ATTRACTORPOSITION").AsVector();
                Force = e.GetVariableBySemantic("ATTRACTORFORCE").AsVector();
                Power = e.GetVariableBySemantic("ATTRACTORPOWER").AsScalar();
            }
        }

        #endregion

        protected override string ShaderName
        {
            get { return "Attractor"; }
        }


        public override BehaviourMode Mode
        {
            get
            {
                // Reported as a force accumulator, and DoApply writes only the Force attribute,
                // never Position.
                return BehaviourMode.ForceAccumulator;
            }
        }



        public override bool AllowRotate
        {
            get { return false; }
        }


        public Attractor()
        {
            Properties = new AttractorProperties{};
        }

        protected override void OnInitialize()
        {
            shaderCache = GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            selectionShaderCache = GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
           
        }

        public class AttractorProperties : ParticleBehaviourProperties
        {
            public Vector3 Position { get; set; }
            public float Radius { get; set; }
            public Vector3 Strength { get; set; }
            public float Power { get; set; }
            public AttractorProperties()
            {
                Position = Vector3.Zero;
                Radius = 0.1f;
                Strength = new Vector3(0.1f);
                Power = 1.0f;
            }
        }


        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.BindForRead(particleBindCache, ParticleAttribute.Position);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force);
            particles.ApplyCountBuffer(particleBindCache, shader); 

            // The selection variant of the effect has its own variable handles, so values must go
            // to the cache that matches the effect being run.
            ShaderVariableCache cache = particles.HasSelector ? selectionShaderCache : shaderCache;
            // Position and radius are packed into one float4, with xyz as the position and w as
            // the radius, so the defaults upload as (0, 0, 0, 0.1).
            cache.Attractor.Set(new Vector4(Properties.Position, Properties.Radius));
            cache.Force.Set(Properties.Strength);

            cache.Power.Set(Properties.Power);
            DefaultPass.Apply(context);
            particles.DispatchAll(context);

            // Clears the compute stage state set up for this dispatch before the next behaviour
            // runs.
            context.CleanUpCS();
        }


    }
}
