/*
 * Emits one particle per entry of a caller-supplied structured buffer of positions, tinting each
 * with the property colour. VariableCache passes the count, the buffer and the colour to the
 * shader. ParticleEffectBinderCache binds the particle attribute buffers. Both caches are built in
 * OnInitialize, once ShaderInstance exists. Emission is skipped unless the store has Age and
 * Color, EmitterCount is non-zero and EmitBuffer is set. A run reports a static result equal to
 * EmitterCount.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class GeoEmitter : AbstractParticleEmitter<GeoEmitter.GeoEmitterProperties>
    {
        public class GeoEmitterProperties : ParticleEmitterProperties
        {
            public Color4 Color { get; set; }

            public int EmitterCount { get; set; }

            public DX11StructuredBuffer EmitBuffer { get; set; }
            
            public GeoEmitterProperties()
            {
                this.Color = Color4.White;
                // A new emitter starts with a count of 0, so DoEmit does nothing until both a
                // count and EmitBuffer are supplied.
                this.EmitterCount = 0;
            }
        }
        
        private VariableCache variableCache;
        private ParticleEffectBinderCache particleCache;

        protected override string ShaderName => "GeoEmitter";

        public GeoEmitter()
        {
            this.Properties = new GeoEmitterProperties();
        }

        protected override void OnInitialize()
        {
            this.variableCache = new VariableCache(this.ShaderInstance);
            this.particleCache = new ParticleEffectBinderCache(this.ShaderInstance);
        }

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            // The Emit pass writes age and colour, so a particle store lacking either attribute is
            // skipped entirely.
            if (!emitterContext.HasAttribute(ParticleAttribute.Age) ||
                !emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                return ParticleEmitterResult.DidNotRun();
            }

            if (Properties.EmitterCount == 0 || Properties.EmitBuffer == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            
            // Attribute buffers bound as writable views for the Emit pass.
            var fieldDispatch = ParticleAttribute.InitialPosition | ParticleAttribute.Color | ParticleAttribute.Age | ParticleAttribute.MiscID | ParticleAttribute.EmitterID;

            this.variableCache.Count.Set(Properties.EmitterCount);
            this.variableCache.EmitPositionBuffer.SetResource(Properties.EmitBuffer.ShaderView);
            this.variableCache.Color.Set(this.Properties.Color);

            // The count buffer, the variables and the write bindings are all set before the pass
            // is applied, because EffectPass.Apply commits the effect's current state to the
            // context.
            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.particleCache, fieldDispatch, false);
            this.variableCache.Emit.Apply(context.Context);
            
            context.DispatchX(this.Properties.EmitterCount, 32);
            context.CleanUpCS();

            // The checked cast throws OverflowException for a negative EmitterCount; zero never
            // reaches here because of the early return above.
            return ParticleEmitterResult.Static(checked((uint)this.Properties.EmitterCount));
        }
        
        protected override void OnDispose()
        {
            base.OnDispose();
        }

        private class VariableCache
        {
            public EffectVectorVariable Color;
            public EffectScalarVariable Count;
            public EffectShaderResourceVariable EmitPositionBuffer;
            public EffectPass Emit;

            /// <summary>
            /// Each semantic lookup and the "Emit" technique lookup happen once per shader instance
            /// rather than on every emit.
            /// </summary>
            public VariableCache(EffectInstance e)
            {
                this.Color = e.GetVariableBySemantic("EMITCOLOR").AsVector();
                this.Count = e.GetVariableBySemantic("EMITTERCOUNT").AsScalar();
                this.EmitPositionBuffer = e.GetVariableBySemantic("EMITBUFFER").AsShaderResource();
                this.Emit = e.Effect.GetTechniqueByName("Emit").GetPassByIndex(0);
            }
        }
    }
}
