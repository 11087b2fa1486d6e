/*
 * Pushes particles with a force sampled from a 3D texture, mapping positions through the inverse
 * of the field transform. Nothing happens until a texture is assigned. After that, each call binds
 * positions for reading and Force or RotationForce for writing depending on Rotate, then uploads
 * the texture, the inverted transform, the strength and the delta time. It applies pass 0 and
 * dispatches over all particles. Variable handles for the plain and selection effects are built
 * once in OnInitialize and picked by whether a selector is present.
 */
using SeldaVik.Core.Attributes;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class Field3d : AbstractParticleBehaviour<Field3d.Field3dProperties>
    {
        #region variable cache

        /// <summary>
        /// Handles used when no selector is active.
        /// </summary>
        ShaderVariableCache shaderCache;
        ShaderVariableCache selectionShaderCache;
        private class ShaderVariableCache
        {
            public EffectShaderResourceVariable FieldTexture;
            public EffectMatrixVariable FieldTransform;
            public EffectVectorVariable FieldStrength;
            public EffectScalarVariable DeltaTime;

            public ShaderVariableCache(EffectInstance e)
            {
                FieldTexture = e.GetVariableBySemantic("FIELDTEXTURE").AsShaderResource();
                FieldTransform = e.GetVariableBySemantic("FIELDTRANSFORM").AsMatrix();
                FieldStrength = e.GetVariableBySemantic("FIELDSTRENGTH").AsVector();
                DeltaTime = e.GetVariableBySemantic("DELTATIME").AsScalar();
            }
        }

        #endregion


        protected override string ShaderName
        {
            get { return "ForceField3d"; }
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
            get { return false; }
        }



        public Field3d()
        {
            Properties = new Field3dProperties { };
        }

        public class Field3dProperties : ParticleBehaviourProperties
        {
            public Vector3 Strength { get; set; }
            /// <summary>
            /// The shader receives the inverse of this matrix rather than the matrix itself.
            /// </summary>
            public Matrix FieldTransform { get; set; }
            public IDxTexture3D FieldTexture { get; set; }
            /// <summary>
            /// Only Strength is defaulted, to 1.0 on all three axes; the texture starts null, which
            /// keeps DoApply inactive.
            /// </summary>
            public Field3dProperties()
            {
                Strength = new Vector3(1.0f);
            }
        }

        protected override void OnInitialize()
        {
            shaderCache = GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            selectionShaderCache = GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
           
        }


        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // An early exit with nothing bound, so no CleanUpCS call is needed on this path.
            if (Properties.FieldTexture == null) return;

            particles.ApplyCountBuffer(particleBindCache, shader);

            particles.BindForRead(particleBindCache, ParticleAttribute.Position);
            // RotationForce is written when Rotate is set, and Force otherwise.
            if (Rotate) 
                particles.BindForWrite(particleBindCache, ParticleAttribute.RotationForce);
            else
                particles.BindForWrite(particleBindCache, ParticleAttribute.Force);

            ShaderVariableCache cache = particles.HasSelector ? selectionShaderCache : shaderCache;

            cache.FieldTexture.SetResource(Properties.FieldTexture.ShaderView);
            // The transform is inverted each frame; for example, a translation by (1, 0, 0)
            // uploads a translation by (-1, 0, 0).
            cache.FieldTransform.SetMatrix(Matrix.Invert(Properties.FieldTransform));
            cache.FieldStrength.Set(Properties.Strength);
            cache.DeltaTime.Set(particles.DeltaTime);

            // Applies pass 0 of the instance directly before dispatching over every particle.
            shader.ApplyPass(context,0);
            particles.DispatchAll(context);

            context.CleanUpCS();


        }
    }
}
