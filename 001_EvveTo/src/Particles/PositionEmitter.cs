/*
 * Emits Count particles whose start positions and velocities are generated on the CPU and uploaded
 * to two dynamic structured buffers. UpdateBuffers recreates those buffers and their CPU arrays
 * whenever Count no longer matches. UploadBuffers fills the arrays from fixed or freshly drawn
 * seeds and writes them to the GPU. DoEmit calls UploadBuffers each time unless ManualUpdate is
 * set, in which case the caller decides when to call UploadBuffers and DoEmit reuses the last
 * uploaded data. Shader variables and the first passes of the Emit and EmitColor techniques are
 * looked up once in VariableCache, so DoEmit applies a pass directly.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class PositionEmitter : AbstractParticleEmitter<PositionEmitter.PositionEmitterProperties>
    {
        protected override string ShaderName
        {
            get
            {
                return "RandomEmitter";
            }
        }

        Random r = new Random();

        public class PositionEmitterProperties : ParticleEmitterProperties
        {       
            /// <summary>
            /// PositionDeviation and VelocityDeviation are full widths of a box centred on Position
            /// and Velocity, so 0.2 on an axis spreads values by plus or minus 0.1.
            /// </summary>
            public int Count { get; set; }
            public Vector3 Position { get; set; }
            [SeldaVik.Core.Attributes.Name("Position Deviation")]
            public Vector3 PositionDeviation { get; set; }
            public Vector3 Velocity { get; set; }
            [SeldaVik.Core.Attributes.Name("Deviation Deviation")]
            public Vector3 VelocityDeviation { get; set; }
            public Color4 Color { get; set; }

            [SeldaVik.Core.Attributes.Name("Position Seed")]
            public int PositionSeed { get; set; }
            [SeldaVik.Core.Attributes.Name("Velocity Seed")]
            public int VelocitySeed { get; set; }
            /// <summary>
            /// When true, PositionSeed and VelocitySeed reproduce the same arrays on every upload;
            /// when false, each upload draws new seeds from r.
            /// </summary>
            [SeldaVik.Core.Attributes.Name("Fixed Seed")]
            public bool FixedSeed { get; set; }
            /// <summary>
            /// When true, DoEmit skips uploading, and new data arrives only when the caller invokes
            /// UploadBuffers.
            /// </summary>
            [SeldaVik.Core.Attributes.Name("Manual Update")]
            public bool ManualUpdate { get; set; }
            
            public PositionEmitterProperties()
            {
                Count = 32;
                Position = new Vector3(0, 5, 0);
                PositionDeviation = new Vector3(0.2f, 0.2f, 0.2f);
                Velocity = new Vector3(0, -0.2f, 0);
                VelocityDeviation = new Vector3(0.01f, 0.01f, 0.01f);
                Color = Color4.White;
                PositionSeed = 0;
                VelocitySeed = 0;
                FixedSeed = false;
                ManualUpdate = false;
            }
        }

        public PositionEmitter()
        {
            this.Properties = new PositionEmitterProperties();
        }

        /// <summary>
        /// Holds semantic-bound variables and the first pass of each emit technique, fetched once
        /// from the effect instance so DoEmit avoids repeated lookups.
        /// </summary>
        class VariableCache
        {
            public EffectVectorVariable Color;
            public EffectScalarVariable Count;
            public EffectShaderResourceVariable EmitPositionBuffer;
            public EffectShaderResourceVariable EmitVelocityBuffer;
            public EffectPass Emit;
            public EffectPass EmitColor;

            public VariableCache(EffectInstance e)
            {                
                this.Color = e.GetVariableBySemantic("EMITCOLOR").AsVector();
                this.Count = e.GetVariableBySemantic("EMITTERCOUNT").AsScalar();
                this.EmitPositionBuffer = e.GetVariableBySemantic("EMITPOSITIONBUFFER").AsShaderResource();
                this.EmitVelocityBuffer = e.GetVariableBySemantic("EMITVELOCITYBUFFER").AsShaderResource();
                this.Emit = e.Effect.GetTechniqueByName("Emit").GetPassByIndex(0);
                this.EmitColor = e.Effect.GetTechniqueByName("EmitColor").GetPassByIndex(0);
            }
        }

        /// <summary>
        /// The GPU buffers and the CPU arrays below always have Properties.Count elements once
        /// UpdateBuffers has run.
        /// </summary>
        DX11StructuredBuffer pos;
        DX11StructuredBuffer vel;

        Vector3[] posarray;
        Vector3[] velarray;

        VariableCache variableCache;
        ParticleEffectBinderCache particleCache;

        /// <summary>
        /// UpdateBuffers runs first so the buffers exist before the first emit.
        /// </summary>
        protected override void OnInitialize()
        {
            UpdateBuffers();

            variableCache = new VariableCache(this.ShaderInstance);
            particleCache = new ParticleEffectBinderCache(this.ShaderInstance);
        }

        /// <summary>
        /// Each component is initial + (u - 0.5) * width with u in [0, 1), giving the range
        /// [initial - width/2, initial + width/2). For example, initial.Y = 5, width.Y = 0.2 and u
        /// = 0.75 give 5.05. X, Y and Z are drawn in that order per element, so the seed fixes the
        /// whole array.
        /// </summary>
        void GenerateVector3(Vector3[] data, int seed, Vector3 width, Vector3 initial)
        {
            Random r= new Random(seed);

            for(int i=0; i<data.Length; ++i)
            {
                float deltax = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].X = initial.X + (deltax * width.X);
                float deltay = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].Y = initial.Y + (deltay * width.Y);
                float deltaz = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].Z = initial.Z + (deltaz * width.Z);

            }
        }

        /// <summary>
        /// Rebuilds only when there are no buffers yet or Count has changed, disposing the old
        /// buffers before replacing them.
        /// </summary>
        void UpdateBuffers()
        {
            if (pos == null || this.Properties.Count != pos.ElementCount)
            {
                if (pos != null)
                {
                    pos.Dispose();
                    pos = null;
                }

                if (vel != null)
                {
                    vel.Dispose();
                    vel = null;
                }

                posarray = new Vector3[this.Properties.Count];
                velarray = new Vector3[this.Properties.Count];

                pos = DX11StructuredBuffer.CreateDynamic<Vector3>(this.device, this.Properties.Count);
                vel = DX11StructuredBuffer.CreateDynamic<Vector3>(this.device, this.Properties.Count);
            }
        }

        public void UploadBuffers(FeralTic.DX11.RenderContext context)
        {
            UpdateBuffers();

            // Both seeds are drawn together so positions and velocities use separate streams.
            int posseed = Properties.FixedSeed ? Properties.PositionSeed : r.Next();
            int velseed = Properties.FixedSeed ? Properties.VelocitySeed : r.Next();


            GenerateVector3(posarray, posseed, this.Properties.PositionDeviation, this.Properties.Position);
            GenerateVector3(velarray, velseed, this.Properties.VelocityDeviation, this.Properties.Velocity);

            // Both arrays must already match the buffer sizes, which the UpdateBuffers call above
            // ensures.
            pos.WriteData(context, posarray);
            vel.WriteData(context, velarray);
        }

        protected override ParticleEmitterResult DoEmit(FeralTic.DX11.RenderContext context, ParticleEmitterContext emitterContext)
        {
            // Runs even under ManualUpdate so the buffers bound below always match Count.
            UpdateBuffers();

            if (!Properties.ManualUpdate)
            {
                UploadBuffers(context);
            }

            ParticleAttribute attributeMask = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Age;
            // Color is added only when present; the same test below picks the matching pass.
            attributeMask |= emitterContext.HasAttribute(ParticleAttribute.Color) ? ParticleAttribute.Color : 0;

            variableCache.Count.Set(this.Properties.Count);
            variableCache.EmitPositionBuffer.SetResource(pos.ShaderView);
            variableCache.EmitVelocityBuffer.SetResource(vel.ShaderView);
            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(particleCache, attributeMask);


            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                // EMITCOLOR must be set before the pass is applied so the pass sees the current
                // color.
                variableCache.Color.Set(this.Properties.Color);
                variableCache.EmitColor.Apply(context);
            }
            else
            {
                variableCache.Emit.Apply(context);
            }


            // Dispatches the emit pass sized from Count, with 8 as the second argument.
            context.DispatchX(this.Properties.Count, 8);
            context.CleanUpCS();
            
            // Reports Count as a fixed emitted number; a negative Count throws in the checked
            // cast.
            return ParticleEmitterResult.Static(checked((uint)this.Properties.Count));
        }

        /// <summary>
        /// pos and vel are always created together, so checking pos covers both.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (pos != null)
            {
                pos.Dispose();
                pos = null;

                vel.Dispose();
                vel = null;
            }
        }

    }
}
