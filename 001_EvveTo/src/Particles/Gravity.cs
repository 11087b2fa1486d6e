/*
 * Adds a constant acceleration vector to each particle's force in one compute dispatch per call,
 * or to its rotation force when Rotate is set. The gravity vector and the frame's delta time go
 * through cached handles, taken from the plain or selection cache depending on whether a selector
 * is present. No particle attribute is bound for reading, because the value is the same for every
 * particle.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SeldaVik.Core.Attributes;

namespace EvveTo.Particles
{
    public class Gravity : AbstractParticleBehaviour<Gravity.GravityProperties>
    {

        #region variable cache

        /// <summary>
        /// Set once in OnInitialize, together with the selection cache below.
        /// </summary>
        ShaderVariableCache shaderCache;
        ShaderVariableCache selectionShaderCache;
        private class ShaderVariableCache
        {
            public EffectVectorVariable Gravity;
            public EffectScalarVariable DeltaTime;

            public ShaderVariableCache(EffectInstance e)
            {
                Gravity = e.GetVariableBySemantic("GRAVITY").AsVector();
                DeltaTime = e.GetVariableBySemantic("DELTATIME").AsScalar();
            }
        }

        #endregion

        protected override string ShaderName
        {
            get { return "Gravity"; }
        }

        public override BehaviourMode Mode
        {
            get
            {
                return BehaviourMode.ForceAccumulator;
            }
        }



        public override bool AllowRotate
        {
            get { return true; }
        }



        public Gravity()
        {
            Properties = new GravityProperties{};
        }

        protected override void OnInitialize()
        {
            shaderCache = GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            selectionShaderCache = GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            
        }



        public class GravityProperties : ParticleBehaviourProperties
        {
            public Vector3 Gravity { get; set; }
            public GravityProperties()
            {
                // The default pulls along negative Y with magnitude 0.098 and leaves X and Z at
                // zero.
                Gravity = new Vector3(0.0f,-0.098f,0.0f);
            }
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Writing RotationForce lets the same constant vector drive spin instead of
            // translation.
            if (Rotate)
                particles.BindForWrite(particleBindCache, ParticleAttribute.RotationForce);
            else
                particles.BindForWrite(particleBindCache, ParticleAttribute.Force);
            particles.ApplyCountBuffer(particleBindCache, shader);

            // The selection effect has separate variable handles, so the cache has to match the
            // effect being dispatched.
            ShaderVariableCache cache = particles.HasSelector ? selectionShaderCache : shaderCache;
            
            cache.DeltaTime.Set(particles.DeltaTime);
            cache.Gravity.Set(Properties.Gravity);
            
            
            DefaultPass.Apply(context);
            particles.DispatchAll(context);
            context.CleanUpCS();
        }
    }
}
