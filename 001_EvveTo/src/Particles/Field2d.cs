/*
 * Pushes particles with a force sampled from a 2D texture, mapping positions through the inverse
 * of the field transform. DoApply does nothing until a texture is assigned. Otherwise it binds
 * positions for reading and Force or RotationForce for writing, depending on Rotate. It then
 * uploads the texture, the inverted transform, the strength and the frame's delta time, and
 * dispatches over all particles. Handles for the plain and selection effects are cached in
 * OnInitialize.
 */
using SeldaVik.Core.Attributes;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class Field2d : AbstractParticleBehaviour<Field2d.Field2dProperties>
    {



        #region variable cache

        /// <summary>
        /// Handles for the effect without a selector; the selection effect uses its own set.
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
            get { return "ForceField2d"; }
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



        public Field2d()
        {
            Properties = new Field2dProperties { };
        }

        public class Field2dProperties : ParticleBehaviourProperties
        {
            /// <summary>
            /// Strength has two components here and is uploaded unchanged as FIELDSTRENGTH.
            /// </summary>
            public Vector2 Strength { get; set; }
            /// <summary>
            /// DoApply uploads the inverse of this matrix, not the matrix itself.
            /// </summary>
            public Matrix FieldTransform { get; set; }
            public IDxTexture2D FieldTexture { get; set; }
            /// <summary>
            /// Only Strength gets a default; the texture stays null, so the behaviour is inactive
            /// until FieldTexture is assigned.
            /// </summary>
            public Field2dProperties()
            {
                Strength = new Vector2(1.0f);
            }
        }

        protected override void OnInitialize()
        {
            shaderCache = GetCache<ShaderVariableCache>(e=> new ShaderVariableCache(e));
            selectionShaderCache = GetSelectionCache<ShaderVariableCache>(e=> new ShaderVariableCache(e));
            
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Returning before any binding means there is no dispatch and no compute state to
            // clean up when no texture is set.
            if (Properties.FieldTexture == null) return;

            particles.ApplyCountBuffer(particleBindCache, shader);

            particles.BindForRead(particleBindCache, ParticleAttribute.Position);
            // Rotate picks the output buffer: RotationForce when set, Force otherwise, while
            // Position is always the input.
            if (Rotate)
                particles.BindForWrite(particleBindCache, ParticleAttribute.RotationForce);
            else
                particles.BindForWrite(particleBindCache, ParticleAttribute.Force);
            ShaderVariableCache cache = particles.HasSelector ? selectionShaderCache : shaderCache;

            cache.FieldTexture.SetResource(Properties.FieldTexture.ShaderView);
            // The inverse is computed on the CPU on every call; for example, a transform that
            // scales by 2 uploads a scale of 0.5.
            cache.FieldTransform.SetMatrix(Matrix.Invert(Properties.FieldTransform));
            cache.FieldStrength.Set(Properties.Strength);
            cache.DeltaTime.Set(particles.DeltaTime);

            

            DefaultPass.Apply(context);
            particles.DispatchAll(context);

            context.CleanUpCS();


        }
    }
   
}
