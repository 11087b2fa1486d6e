/*
 * Assigns each particle a size between MinSize and MaxSize from a fixed table of random floats.
 * The table holds 1024 values drawn from a generator seeded with 0, so every instance gets the
 * same sequence. It becomes an immutable structured buffer in OnInitialize. Variable handles for
 * both effect builds are cached in OnInitialize, DoApply sets the handles that match the context,
 * and it then applies the base class's DefaultPass. Only Size is needed, and nothing is read from
 * the particles.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using System;
using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class SizeJitter : AbstractParticleBehaviour<SizeJitter.SizeJitterProperties>
    {

        protected override string ShaderName
        {
            get { return "SizeJitter"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        public SizeJitter()
            : base()
        {
            this.Properties = new SizeJitterProperties();
        }

        /// <summary>
        /// Built in OnInitialize with 1024 elements and bound as RANDOMBUFFER on every Apply.
        /// </summary>
        DX11StructuredBuffer randomBuffer;

        protected override void OnInitialize()
        {
            // Seed 0 gives the same 1024 values on every run; NextDouble returns values from 0 up
            // to but not including 1.
            var random = new Random(0);
            var array = new float[1024];
            for (int i = 0; i < 1024; i++)
            {
                array[i] = (float)random.NextDouble();
            }
            this.randomBuffer = DX11StructuredBuffer.CreateImmutable<float>(device, array);
            // Both caches are built here because the base class passes either build to DoApply,
            // and each build has its own handles.
            this.shaderCache = this.GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            this.selectionShaderCache = this.GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
        }

        protected override bool HasSelectionSupport
        {
            get
            {
                return true;
            }
        }

        protected override void DoApply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext particles, FeralTic.DX11.EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Only Size is checked, because this behaviour binds nothing for reading.
            if (!particles.HasAttribute(ParticleAttribute.Size))
                return;

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Size, false);

            // Must match the instance the base class chose, or the values would be set on an
            // effect that is not dispatched.
            var variable = particles.HasSelector ? this.selectionShaderCache : this.shaderCache;
            variable.MinSize.Set(this.Properties.MinSize);
            // The range is sent instead of the maximum; the defaults give MinSize 0.5 and
            // SizeRange 1.0 - 0.5 = 0.5, and a MaxSize below MinSize makes the range negative.
            variable.SizeRange.Set(this.Properties.MaxSize - this.Properties.MinSize);
            variable.Offset.Set(this.Properties.Offset);
            // With the table above this is 1024.
            variable.RandomBufferCount.Set(this.randomBuffer.ElementCount);
            variable.RandomBuffer.SetResource(this.randomBuffer.ShaderView);

            // DefaultPass was set by the base Apply to pass 0 of the instance in use.
            this.DefaultPass.Apply(context);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared so that later stages can use the Size buffer.
            context.CleanUpCS();
        }

        /// <summary>
        /// Resolves the five shader variables once per effect instance by semantic.
        /// </summary>
        private class ShaderVariableCache
        {
            public EffectScalarVariable MinSize;
            public EffectScalarVariable SizeRange;
            public EffectScalarVariable RandomBufferCount;
            public EffectScalarVariable Offset;
            public EffectShaderResourceVariable RandomBuffer;
            public ShaderVariableCache(EffectInstance e)
            {
                MinSize = e.GetVariableBySemantic("MINSIZE").AsScalar();
                SizeRange = e.GetVariableBySemantic("SIZERANGE").AsScalar();
                RandomBufferCount = e.GetVariableBySemantic("RANDOMBUFFERCOUNT").AsScalar();
                Offset = e.GetVariableBySemantic("OFFSET").AsScalar();
                RandomBuffer = e.GetVariableBySemantic("RANDOMBUFFER").AsShaderResource();
            }
        }

        ShaderVariableCache shaderCache;
        ShaderVariableCache selectionShaderCache;

        public class SizeJitterProperties : ParticleBehaviourProperties
        {
            public float MinSize
            {
                get;
                set;
            }
            public float MaxSize
            {
                get;
                set;
            }
            public int ElementCount
            {
                get;
                set;
            }
            public int Offset
            {
                get;
                set;
            }
            public SizeJitterProperties()
                : base()
            {
                this.MinSize = 0.5f;
                this.MaxSize = 1.0f;
                this.ElementCount = 2;
                // Offset defaults to 0.
                this.Offset = 0;
            }
        }
    }
}
