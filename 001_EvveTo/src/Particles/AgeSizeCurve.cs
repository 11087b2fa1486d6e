/*
 * Sets particle Size from age after integration, through the AgeSizeCurve effect sampling the
 * Curve texture at a rate set by Speed. Unlike the sibling behaviours, it looks up its effect
 * variables and pass once per effect instance in OnInitialize. DoApply then sets those cached
 * handles instead of calling SetBySemantic each frame. The handle set is chosen to match whether
 * the context has a selector. DoApply needs Size, Age and a Curve, and otherwise returns without
 * dispatching.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.ComponentModel.Composition;

namespace EvveTo.Particles
{
    public class AgeSizeCurve : AbstractParticleBehaviour<AgeSizeCurve.AgeSizeCurveProperties>
    {
        protected override string ShaderName
        {
            get { return "AgeSizeCurve"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public AgeSizeCurve()
            : base()
        {
            this.Properties = new AgeSizeCurveProperties();
        }

        /// <summary>
        /// Holds the SIZETEXTURE and AGESPEED handles and pass 0 of one effect instance; handles
        /// from one instance have no effect on the other.
        /// </summary>
        private class VariableCache
        {
            public EffectShaderResourceVariable SizeTexture;
            public EffectScalarVariable AgeSpeed;
            public EffectPass Pass;

            public VariableCache(EffectInstance instance)
            {
                this.SizeTexture = instance.GetVariableBySemantic("SIZETEXTURE").AsShaderResource();
                this.AgeSpeed = instance.GetVariableBySemantic("AGESPEED").AsScalar();
                this.Pass = instance.GetPass(0);
            }
        }
        VariableCache variableCache;
        VariableCache selectionVariableCache;
        protected override void OnInitialize()
        {
            // The base OnInitialize is empty, but it is kept in the chain.
            base.OnInitialize();

            // Two caches are needed because DoApply can receive either build; the selection build
            // exists because HasSelectionSupport returns true.
            variableCache = this.GetCache<VariableCache>(e => new VariableCache(e));
            selectionVariableCache = this.GetSelectionCache<VariableCache>(e => new VariableCache(e));
        }
        protected override bool HasSelectionSupport
        {
            get
            {
                return true;
            }
        }
        protected override void DoApply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext behaviourContext, FeralTic.DX11.EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            if (!behaviourContext.CheckRequirements(ParticleAttribute.Size, ParticleAttribute.Age))
                return;

            if (this.Properties.Curve == null)
                return;

            behaviourContext.ApplyCountBuffer(particleBindCache, shader);
            behaviourContext.BindForRead(particleBindCache, ParticleAttribute.Age);
            behaviourContext.BindForWrite(particleBindCache, ParticleAttribute.Size, false);

            // Must match the instance the base class picked, otherwise values would be set on an
            // effect that is not dispatched.
            var variable = behaviourContext.HasSelector ? this.selectionVariableCache : this.variableCache;

            variable.SizeTexture.SetResource(Properties.Curve.ShaderView);
            variable.AgeSpeed.Set(Properties.Speed);
            // The cached pass replaces shader.ApplyPass; it is pass 0 of the same instance.
            variable.Pass.Apply(context);
            behaviourContext.DispatchAll(
               context,
               64);
            // Compute bindings are cleared after the dispatch so that later stages can use the
            // Size buffer.
            context.CleanUpCS();
        }
        public class AgeSizeCurveProperties : ParticleBehaviourProperties
        {

            public float Speed
            {
                get;
                set;
            }
            [SeldaVik.Core.Attributes.Ignore]
            public DX11Texture1D Curve
            {
                get;
                set;
            }

            public AgeSizeCurveProperties()
                : base()
            {
                // Only Speed gets a default; Curve stays null until assigned.
                this.Speed = 1.0f;
            }
        }
    }
}
