/*
 * Damps or clamps particle velocity after integration, or does both, acting on rotation velocity
 * instead when Rotate is set. The two flags choose between three techniques, and when both flags
 * are off the method returns before anything is bound. The pass for each technique is looked up
 * once per effect in OnInitialize, in both a plain and a selection cache. DoApply then applies the
 * chosen pass directly rather than a default pass.
 */
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SeldaVik.Core.Attributes;

namespace EvveTo.Particles
{
    public class VelocityDamp : AbstractParticleBehaviour<VelocityDamp.VelocityDampProperties>
    {


        #region variable cache

        ShaderVariableCache shaderCache;
        ShaderVariableCache selectionShaderCache;


        private class ShaderVariableCache
        {
            public EffectScalarVariable DampingAmount;
            public EffectVectorVariable ClampValue;

            public EffectPass DampPass;
            public EffectPass ClampPass;
            public EffectPass DampClampPass;

            public ShaderVariableCache(EffectInstance e)
            {
                // Each semantic string must match the effect's declaration exactly, character for
                // character, or the handle will not refer to the intended variable.
                DampingAmount = e.GetVariableBySemantic("DAMPINGAMOUT").AsScalar();
                ClampValue = e.GetVariableBySemantic("CLAMPVALUE").AsVector();

                // Each named technique must exist in the effect, and only its first pass is used.
                DampPass = e.Effect.GetTechniqueByName("Damp").GetPassByIndex(0);
                ClampPass = e.Effect.GetTechniqueByName("Clamp").GetPassByIndex(0);
                DampClampPass = e.Effect.GetTechniqueByName("DampClamp").GetPassByIndex(0);
            }
        }

        #endregion


        protected override string ShaderName
        {
            get { return "DampVelocity"; }
        }


        public override BehaviourMode Mode
        {
            get
            {
                return BehaviourMode.PostIntegrate;
            }
        }


        public override bool AllowRotate
        {
            get { return false; }
        }


        public VelocityDamp()
        {
            Properties = new VelocityDampProperties{};
        }

        protected override void OnInitialize()
        {
            shaderCache = GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            selectionShaderCache = GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
         
        }

        public class VelocityDampProperties : ParticleBehaviourProperties
        {
            [Name("Do Clamp")]
            public bool DoClamp { get; set; }

            [Name("Do Damp")]
            public bool DoDamp { get; set; }

            [Name("Damp Amount")]
            public float Amount { get; set; }


            [Name("Mximum Velocity")]
            public Vector3 ClampValue { get; set; }
            



            public VelocityDampProperties()
            {
                Amount = 1.0f;
                DoClamp = false;
                DoDamp = true;
                // The defaults damp with amount 1.0 and no clamp, so a new instance runs the Damp
                // technique.
                ClampValue = Vector3.One;
            }
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // With both flags off, nothing is bound or dispatched, so the velocity buffer keeps
            // its integrated value.
            if (!Properties.DoDamp && !Properties.DoClamp) return;
            // Only a write binding is made, to RotationVelocity or Velocity, and no other
            // attribute is read.
            if (Rotate)
                particles.BindForWrite(particleBindCache, ParticleAttribute.RotationVelocity);
            else
                particles.BindForWrite(particleBindCache, ParticleAttribute.Velocity);
            particles.ApplyCountBuffer(particleBindCache, shader);

            ShaderVariableCache cache = particles.HasSelector ? selectionShaderCache : shaderCache;


            // Both values are uploaded whichever pass is chosen, so switching the flags needs no
            // extra setup.
            cache.DampingAmount.Set(Properties.Amount);
            cache.ClampValue.Set(Properties.ClampValue);

            // Both flags select DampClamp, DoDamp alone selects Damp, and DoClamp alone selects
            // Clamp; the case with both flags off never reaches this point.
            if (Properties.DoDamp)
            {
                if (Properties.DoClamp)
                    cache.DampClampPass.Apply(context);
                else
                    cache.DampPass.Apply(context);
            }
            else
                cache.ClampPass.Apply(context);

            particles.DispatchAll(context);
            context.CleanUpCS();

        }
    }
}
