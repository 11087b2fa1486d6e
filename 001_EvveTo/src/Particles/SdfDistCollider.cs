/*
 * Collider that tests particles against a signed-distance volume. ApplyCollider passes the 3D
 * texture, its transform, and the epsilon, restitution and offset values to the "ProcessDistOnly"
 * technique of the SdfCollider shader. It then dispatches over all particles through the collider
 * context. The three caches are built in OnInitialize because they need ShaderInstance, which
 * exists only after Initialize. Nothing runs while DistanceVolume is null.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using System.Xml.Serialization;

namespace EvveTo.Particles
{
    public class SdfDistCollider : AbstractParticleCollider<SdfDistCollider.PropertyBag>
    {
        public class PropertyBag : ParticleColliderProperties
        {
            public float Epsilon { get; set; }

            public float Restitution { get; set; }

            public float DistanceOffset { get; set; }

            [SeldaVik.Core.Attributes.Ignore]
            public Matrix SdfTransform { get; set; }

            [SeldaVik.Core.Attributes.Ignore]
            public IDxTexture3D DistanceVolume { get; set; }
            
            public PropertyBag()
            {
                // The identity transform and a restitution of 1 are the starting values; Epsilon
                // and DistanceOffset start at float default 0.
                SdfTransform = Matrix.Identity;
                Restitution = 1.0f;
            }
        }

        /// <summary>
        /// Semantic variables and the pass for this shader instance, looked up once.
        /// </summary>
        private VariableCache variableCache;
        /// <summary>
        /// Binds particle attribute buffers into this collider's shader instance.
        /// </summary>
        private ParticleEffectBinderCache particleBinder;
        /// <summary>
        /// Binds collider-specific data into the shader; it is filled by AttachContext on each
        /// apply.
        /// </summary>
        private ParticleColliderContext.ColliderShaderBinder colliderBinder;

        public SdfDistCollider()
        {
            this.Properties = new PropertyBag();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            this.variableCache = new VariableCache(this.ShaderInstance);
            this.particleBinder = new ParticleEffectBinderCache(this.ShaderInstance);
            this.colliderBinder = new ParticleColliderContext.ColliderShaderBinder(this.ShaderInstance);
        }

        protected override string ShaderName => "SdfCollider";

        public override eParticleColliderType ColliderType => eParticleColliderType.Sdf;


        protected override void ApplyCollider(RenderContext context, ParticleColliderContext colliderContext)
        {
            var props = this.Properties;

            if (props.DistanceVolume == null)
                return;

            // Particle buffers and collider data are bound into this instance's shader before the
            // variables are set and the pass is applied.
            colliderContext.AttachContext(this.particleBinder, this.colliderBinder);

            // Properties are read on every call, so a changed value takes effect at the next
            // dispatch.
            this.variableCache.DistanceOffset.Set(this.Properties.DistanceOffset);
            this.variableCache.DistanceVolume.SetResource(props.DistanceVolume.ShaderView);
            this.variableCache.Epsilon.Set(this.Properties.Epsilon);
            this.variableCache.Restitution.Set(this.Properties.Restitution);
            this.variableCache.SdfTransform.SetMatrix(props.SdfTransform);

            // ShaderInstance.ApplyPass is applied first, then the "ProcessDistOnly" pass, so the
            // dist-only pass is the one bound at dispatch.
            this.ShaderInstance.ApplyPass(context);
            this.variableCache.Pass.Apply(context.Context);
            
            colliderContext.DispatchAll(context);
            context.CleanUpCS();
        }

        private class VariableCache
        {
            public EffectMatrixVariable SdfTransform;
            public EffectScalarVariable Epsilon;
            public EffectShaderResourceVariable DistanceVolume;
            public EffectScalarVariable Restitution;
            public EffectScalarVariable DistanceOffset;
            
            public EffectPass Pass;

            public VariableCache(EffectInstance e)
            {
                this.SdfTransform = e.GetVariableBySemantic("SDFTRANSFORM").AsMatrix();
                this.Epsilon = e.GetVariableBySemantic("EPSILON").AsScalar();
                this.DistanceVolume = e.GetVariableBySemantic("DISTANCEVOLUME").AsShaderResource();
                this.DistanceOffset = e.GetVariableBySemantic("DISTANCEOFFSET").AsScalar();
                this.Restitution = e.GetVariableBySemantic("RESTITUTION").AsScalar();

                // Only pass 0 of "ProcessDistOnly" is used.
                this.Pass = e.Effect.GetTechniqueByName("ProcessDistOnly").GetPassByIndex(0);
            }
        }
    }
}
