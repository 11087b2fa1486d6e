/*
 * Configures and dispatches the SphereCollider shader over the particle collider context for a
 * sphere given by center and radius, with a sign for inside or outside mode and a restitution.
 * OnInitialize caches three variables and pass 0 and builds the binders after the base class has
 * run. ApplyCollider attaches the binders, sets the values, applies the pass, dispatches and
 * resets compute state.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

namespace EvveTo.Particles
{
    public class SphereCollider :AbstractParticleCollider<SphereCollider.SphereColliderProperties>
    {
        private class VariableCache
        {
            public EffectVectorVariable Sphere;
            public EffectScalarVariable Sign;
            public EffectScalarVariable Restitution;
            public EffectPass Pass;
            public VariableCache(EffectInstance e)
            {
                Sphere = e.GetVariableBySemantic("SPHERE").AsVector();
                Sign = e.GetVariableBySemantic("SIGN").AsScalar();
                Restitution = e.GetVariableBySemantic("RESTITUTION").AsScalar();
                Pass = e.GetPass(0);
            }
        }
        public class SphereColliderProperties : ParticleColliderProperties
        {
            public float Restitution { get; set; }
            public Vector3 Center { get; set; }
            public float Radius { get; set; }
            public bool Inside { get; set; }
            /// <summary>
            /// Defaults to a sphere of radius 0.5 at the origin, outside mode and restitution 1.
            /// </summary>
            public SphereColliderProperties()
                : base()
            {
                Center = Vector3.Zero;
                Radius = .5f;
                Restitution = 1;
                Inside = false;
            }
        }

        private VariableCache variableCache;
        private ParticleEffectBinderCache particleBinder;
        private ParticleColliderContext.ColliderShaderBinder colliderBinder;

        public SphereCollider()
        {
            Properties = new SphereColliderProperties();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // These caches read from ShaderInstance, so they are built only after
            // base.OnInitialize has run.
            variableCache = new VariableCache(this.ShaderInstance);
            particleBinder = new ParticleEffectBinderCache(this.ShaderInstance);
            colliderBinder = new ParticleColliderContext.ColliderShaderBinder(this.ShaderInstance);
        }

        protected override string ShaderName
        {
            get { return "SphereCollider"; }
        }

        public override eParticleColliderType ColliderType
        {
            get { return eParticleColliderType.Sphere; }
        }

        protected override void ApplyCollider(RenderContext context, ParticleColliderContext colliderContext)
        {
            colliderContext.AttachContext(particleBinder, colliderBinder);
            // Inside true sends -1 and false sends 1, so one shader value carries the mode.
            variableCache.Sign.Set(this.Properties.Inside ? -1f : 1f);
            // Center and radius are packed into one float4: center (1,2,3) with radius 0.5 becomes
            // (1,2,3,0.5).
            variableCache.Sphere.Set(new Vector4(this.Properties.Center, this.Properties.Radius));
            variableCache.Restitution.Set(this.Properties.Restitution);
            variableCache.Pass.Apply(context);
            colliderContext.DispatchAll(context);
            context.CleanUpCS();
        }
    }
}
