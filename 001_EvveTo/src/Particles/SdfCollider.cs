/*
 * Configures and dispatches the SdfCollider shader's Process technique, colliding particles
 * against a distance volume and a normals volume held in 3D textures. Unlike the other colliders
 * it finds its pass by technique name, and it skips the whole frame when either volume is missing.
 * OnInitialize builds the variable cache and binders after the base class. ApplyCollider attaches
 * the binders, sets both volumes, the transform and the restitution, applies the pass, dispatches
 * and resets compute state.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

namespace EvveTo.Particles
{
    public class SdfCollider :AbstractParticleCollider<SdfCollider.PropertyBag>
    {
        private class VariableCache
        {
            public EffectMatrixVariable SdfTransform;
            public EffectShaderResourceVariable DistanceVolume;
            public EffectShaderResourceVariable NormalsVolume;
            public EffectScalarVariable Restitution;
            public EffectPass Pass;
            public VariableCache(EffectInstance e)
            {
                this.SdfTransform = e.GetVariableBySemantic("SDFTRANSFORM").AsMatrix();
                this.DistanceVolume = e.GetVariableBySemantic("DISTANCEVOLUME").AsShaderResource();
                this.NormalsVolume = e.GetVariableBySemantic("NORMALSVOLUME").AsShaderResource();
                this.Restitution = e.GetVariableBySemantic("RESTITUTION").AsScalar();
                // Takes pass 0 of the technique named Process, which the effect must contain.
                this.Pass = e.Effect.GetTechniqueByName("Process").GetPassByIndex(0);
            }
        }

        public class PropertyBag :ParticleColliderProperties 
        {
            public float Restitution { get; set; }
            public Matrix SdfTransform { get; set; }
            public IDxTexture3D DistanceVolume { get; set; }
            public IDxTexture3D NormalsVolume { get; set; }

            /// <summary>
            /// Both volumes start null, so the collider does nothing until both are assigned.
            /// </summary>
            public PropertyBag()
                : base()
            {
                this.SdfTransform = Matrix.Identity;
                this.Restitution = 1;
            }
        }

        private ParticleEffectBinderCache particleBinder;
        private ParticleColliderContext.ColliderShaderBinder colliderBinder;

        private VariableCache variableCache;
        
        public SdfCollider()
        {
            Properties = new PropertyBag();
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
            get { return "SdfCollider"; }
        }

        public override eParticleColliderType ColliderType
        {
            get { return eParticleColliderType.Sdf; }
        }
        
        protected override void ApplyCollider(RenderContext context, ParticleColliderContext colliderContext)
        {
            // Properties is read once into a local so every value comes from the same object.
            var props = Properties;
            // With either texture missing, nothing is bound or dispatched, so there is no state to
            // reset.
            if (props.DistanceVolume == null || props.NormalsVolume == null) return;

            colliderContext.AttachContext(particleBinder, colliderBinder);

            variableCache.DistanceVolume.SetResource(props.DistanceVolume.ShaderView);
            variableCache.NormalsVolume.SetResource(props.NormalsVolume.ShaderView);
            // Unlike BoxCollider, this matrix is sent as is, not inverted.
            variableCache.SdfTransform.SetMatrix(props.SdfTransform);
            variableCache.Restitution.Set(props.Restitution);
            variableCache.Pass.Apply(context);

            colliderContext.DispatchAll(context);

            context.CleanUpCS();
        }
    }
}
