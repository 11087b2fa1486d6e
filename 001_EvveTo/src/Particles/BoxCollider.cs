/*
 * Configures and dispatches the BoxCollider compute shader over the particle collider context for
 * a box given by a transform, an inside flag and a restitution. OnInitialize runs the base class
 * first, then caches the shader variables and builds the particle and collider binders from
 * ShaderInstance. Each call to ApplyCollider attaches both binders to the collider context,
 * uploads the values, applies pass 0, dispatches over the particles and resets compute state.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

namespace EvveTo.Particles
{
    public class BoxCollider :AbstractParticleCollider<BoxCollider.BoxColliderProperties>
    {
        /// <summary>
        /// Looks up the shader variables by semantic once, so each frame only sets values. It is
        /// built in OnInitialize, so ApplyCollider must not run before initialization.
        /// </summary>
        private class VariableCache
        {
            public EffectScalarVariable BoxSign;
            public EffectMatrixVariable BoxTransform;
            public EffectScalarVariable Restitution;
            public EffectPass Pass;
            public VariableCache( EffectInstance e )
            {
                BoxSign = e.GetVariableBySemantic("BOXSIGN").AsScalar();
                BoxTransform = e.GetVariableBySemantic("BOXTRANSFORMINVERSE").AsMatrix();
                Restitution = e.GetVariableBySemantic("RESTITUTION").AsScalar();
                Pass = e.GetPass(0);
            }
        }

        /// <summary>
        /// Defaults to an identity transform, outside mode and a restitution of 1.
        /// </summary>
        public class BoxColliderProperties :ParticleColliderProperties
        {
            public Matrix Transform { get; set; }
            public bool Inside { get; set; }
            public float Restitution { get; set; }

            public BoxColliderProperties()
                : base()
            {
                this.Transform = Matrix.Identity;
                this.Inside = false;
                this.Restitution = 1;
            }
        }

        private ParticleEffectBinderCache particleBinder;
        private ParticleColliderContext.ColliderShaderBinder colliderBinder;

        private VariableCache variableCache;

        public BoxCollider()
        {
            Properties = new BoxColliderProperties();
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
            get { return "BoxCollider"; }
        }

        public override eParticleColliderType ColliderType
        {
            get { return eParticleColliderType.Box; }
        }

        protected override void ApplyCollider(RenderContext context, ParticleColliderContext colliderContext)
        {
            colliderContext.AttachContext(particleBinder, colliderBinder);
            // Inside true sends -1 and false sends 1, so one shader value carries the mode.
            variableCache.BoxSign.Set(this.Properties.Inside ? -1f : 1f);
            // The shader gets the inverse of Transform: a box scaled by 2 on every axis sends a
            // matrix that scales by 0.5.
            variableCache.BoxTransform.SetMatrix(Matrix.Invert(this.Properties.Transform));
            variableCache.Restitution.Set(this.Properties.Restitution);
            variableCache.Pass.Apply(context);
            colliderContext.DispatchAll(context);
            // Resets compute shader state after the dispatch, before the next pass binds its own
            // resources.
            context.CleanUpCS();
        }
    }
}
