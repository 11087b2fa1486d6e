/*
 * Configures and dispatches the PlaneCollider compute shader over the particle collider context
 * for a plane described only by a height value Y and a restitution. OnInitialize runs the base
 * class, then caches the two variables and pass 0 and builds the binders from ShaderInstance.
 * ApplyCollider attaches the binders, sets the values, applies the pass, dispatches and resets
 * compute state.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

namespace EvveTo.Particles
{
    public class PlaneCollider :AbstractParticleCollider<PlaneCollider.PlaneColliderProperties>
    {
        /// <summary>
        /// Resolves the variables by semantic once; ApplyCollider uses them, so OnInitialize must
        /// run first.
        /// </summary>
        private class VariableCache
        {
            public EffectScalarVariable Y;
            public EffectScalarVariable Restitution;
            public EffectPass Pass;
            public VariableCache( EffectInstance e )
            {
                Y = e.GetVariableBySemantic("PLANEY").AsScalar();
                Restitution = e.GetVariableBySemantic("RESTITUTION").AsScalar();
                Pass = e.GetPass(0);
            }
        }

        public class PlaneColliderProperties :ParticleColliderProperties
        {
            public float Y { get; set; }
            public float Restitution { get; set; }

            /// <summary>
            /// Defaults to height 0 and restitution 1.
            /// </summary>
            public PlaneColliderProperties()
                : base()
            {
                this.Y = 0;
                this.Restitution = 1;
            }
        }

        private ParticleEffectBinderCache particleBinder;
        private ParticleColliderContext.ColliderShaderBinder colliderBinder;

        private VariableCache variableCache;

        public PlaneCollider()
        {
            Properties = new PlaneColliderProperties();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            variableCache = new VariableCache(this.ShaderInstance);
            particleBinder = new ParticleEffectBinderCache(this.ShaderInstance);
            colliderBinder = new ParticleColliderContext.ColliderShaderBinder(this.ShaderInstance);
        }

        protected override string ShaderName
        {
            get { return "PlaneCollider"; }
        }

        public override eParticleColliderType ColliderType
        {
            get { return eParticleColliderType.Plane; }
        }
        
        protected override void ApplyCollider(RenderContext context, ParticleColliderContext colliderContext)
        {
            // All bindings and values are set before Pass.Apply, so the pass is applied with this
            // frame's values before the dispatch.
            colliderContext.AttachContext(particleBinder, colliderBinder);
            variableCache.Y.Set(this.Properties.Y);
            variableCache.Restitution.Set(this.Properties.Restitution);
            variableCache.Pass.Apply(context);
            colliderContext.DispatchAll(context);
            context.CleanUpCS();
        }
    }
}
