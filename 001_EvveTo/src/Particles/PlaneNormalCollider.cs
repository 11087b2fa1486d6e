/*
 * Collides particles against an infinite plane, defined by a normal and an offset, with a
 * restitution factor, as one compute pass run through a collider context. OnInitialize calls the
 * base first and then uses ShaderInstance to build a particle binder, a collider binder and a
 * cache holding the plane and restitution variables plus pass 0. ApplyCollider attaches both
 * binders to the context, uploads the values, applies the pass and dispatches over all particles.
 */
using FeralTic.DX11;
using SeldaVik.Core.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11.Resources;



namespace EvveTo.Particles
{
    public class PlaneNormalCollider : AbstractParticleCollider<PlaneNormalCollider.PlaneNormalColliderProperties>
    {
        /// <summary>
        /// Binder for particle buffers, created from ShaderInstance in OnInitialize and handed to
        /// the collider context on each apply.
        /// </summary>
        ParticleEffectBinderCache particleBinder;
        ParticleColliderContext.ColliderShaderBinder colliderBinder;
        VariableCache variableCache;
        public PlaneNormalCollider()
        {
            Properties = new PlaneNormalColliderProperties { };
        }

   

        protected override void OnInitialize()
        {
            base.OnInitialize();
            variableCache = new VariableCache(ShaderInstance);
            particleBinder = new ParticleEffectBinderCache(ShaderInstance);
            colliderBinder = new ParticleColliderContext.ColliderShaderBinder(ShaderInstance);
           
        }


        
        protected override string ShaderName
        {
            get { return "PlaneNormalCollider"; }
        }

        public override eParticleColliderType ColliderType
        {
            get
            {
                return eParticleColliderType.Plane;
            }
        }


        public class PlaneNormalColliderProperties : ParticleColliderProperties
        {
            public Vector3 Normal { get; set; }
            public float W { get; set; }
            public float Restitution { get; set; }
            public PlaneNormalColliderProperties()
            {
                Normal = Vector3.Up;
                W = 0.0f;
                // Defaults to an upward plane through the origin with restitution 1.0; restitution
                // is uploaded as given, with no range check.
                Restitution = 1.0f;

            }
        }

        /// <summary>
        /// Holds the semantic lookups and pass 0, fetched once so ApplyCollider does no lookups.
        /// </summary>
        private class VariableCache
        {

            public EffectVectorVariable Plane;
            public EffectScalarVariable Restitution;
            public EffectPass Pass;


            public VariableCache(EffectInstance e)
            {
                Plane = e.GetVariableBySemantic("PLANE").AsVector();
                Restitution = e.GetVariableBySemantic("RESTITUTION").AsScalar();
                Pass = e.GetPass(0);
            }
        }




        protected override void ApplyCollider(RenderContext context, ParticleColliderContext colliderContext)
        {
            // Both binders are attached before the values are set and the pass runs, so the
            // context binds particle and collider data into this shader.
            colliderContext.AttachContext(particleBinder, colliderBinder);
            // The normal is normalized before packing, so Normal (0, 2, 0) with W 3 uploads as (0,
            // 1, 0, 3); W itself is not rescaled.
            variableCache.Plane.Set(new Vector4(Vector3.Normalize(Properties.Normal), Properties.W));
            variableCache.Restitution.Set(Properties.Restitution);


            variableCache.Pass.Apply(context);
            colliderContext.DispatchAll(context);
            context.CleanUpCS();
        }

    }
}
