/*
 * Emits Count particles placed inside a sphere of Radius around Position, with velocities spread
 * in a box around Velocity. Both arrays are generated on the CPU on every emit and uploaded to
 * dynamic structured buffers. UpdateBuffers keeps the buffers and arrays sized to Count. Seeds
 * come from the properties when FixedSeed is set and from r otherwise. The technique is chosen
 * with SelectTechnique each call, VariableCache supplies the four data variables, and the dispatch
 * group count is computed here by ceiling division.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{

    public class SphereEmitter : AbstractParticleEmitter<SphereEmitter.EmitterProperties>
    {
        protected override string ShaderName
        {
            get
            {
                return "RandomEmitter";
            }
        }

        Random r = new Random();

        /// <summary>
        /// Radius is the maximum distance of a position from Position. VelocityDeviation is a full
        /// box width, so 0.01 gives plus or minus 0.005 per axis.
        /// </summary>
        public class EmitterProperties : ParticleEmitterProperties
        {
            public int Count { get; set; }
            public Vector3 Position { get; set; }
            public float Radius { get; set; }
            public Vector3 Velocity { get; set; }
            [SeldaVik.Core.Attributes.Name("Velocity Deviation")]
            public Vector3 VelocityDeviation { get; set; }
            public Color4 Color { get; set; }

            [SeldaVik.Core.Attributes.Name("Position Seed")]
            public int PositionSeed { get; set; }
            [SeldaVik.Core.Attributes.Name("Velocity Seed")]
            public int VelocitySeed { get; set; }
            [SeldaVik.Core.Attributes.Name("Fixed Seed")]
            public bool FixedSeed { get; set; }

            public EmitterProperties()
            {
                Count = 32;
                Position = new Vector3(0, 5, 0);
                Radius = 0.5f;
                Velocity = new Vector3(0, -0.2f, 0);
                VelocityDeviation = new Vector3(0.01f, 0.01f, 0.01f);
                Color = Color4.White;
                PositionSeed = 0;
                VelocitySeed = 0;
                FixedSeed = false;
            }
        }

        public SphereEmitter()
        {
            this.Properties = new EmitterProperties();
        }

        /// <summary>
        /// Caches only the four data variables; techniques are selected by name in DoEmit instead
        /// of being stored here.
        /// </summary>
        class VariableCache
        {
            public EffectVectorVariable Color;
            public EffectScalarVariable Count;
            public EffectShaderResourceVariable EmitPositionBuffer;
            public EffectShaderResourceVariable EmitVelocityBuffer;

            public VariableCache(EffectInstance e)
            {
                this.Color = e.GetVariableBySemantic("EMITCOLOR").AsVector();
                this.Count = e.GetVariableBySemantic("EMITTERCOUNT").AsScalar();
                this.EmitPositionBuffer = e.GetVariableBySemantic("EMITPOSITIONBUFFER").AsShaderResource();
                this.EmitVelocityBuffer = e.GetVariableBySemantic("EMITVELOCITYBUFFER").AsShaderResource();
            }
        }

        DX11StructuredBuffer pos;
        DX11StructuredBuffer vel;

        VariableCache variableCache;
        ParticleEffectBinderCache particleVariableCache;

        Vector3[] posarray;
        Vector3[] velarray;

        /// <summary>
        /// Recreates the buffers and arrays only when they are missing or their length differs from
        /// Count.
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

        protected override void OnInitialize()
        {
            UpdateBuffers();

            variableCache = new VariableCache(this.ShaderInstance);
            particleVariableCache = new ParticleEffectBinderCache(this.ShaderInstance);
        }


        /// <summary>
        /// For each point, a distance is drawn uniformly in [0, radius). A direction comes from
        /// normalizing three values in [-0.5, 0.5). For example, radius 0.5 with a draw of 0.4
        /// gives a distance of 0.2, and deltas (0.3, 0, -0.4) normalize to (0.6, 0, -0.8). Scaled
        /// and offset from (0, 5, 0), that gives (0.12, 5, -0.16).
        /// </summary>
        void GenerateInSphere(Vector3[] data, int seed, float radius, Vector3 initial)
        {
            Random r = new Random(seed);

            for(int i=0; i<data.Length; ++i)
            {
                float radiusModifier = Convert.ToSingle(r.NextDouble() * (double)radius);
                float deltax = Convert.ToSingle(r.NextDouble()) - 0.5f;
                float deltay = Convert.ToSingle(r.NextDouble()) - 0.5f;
                float deltaz = Convert.ToSingle(r.NextDouble()) - 0.5f;

                var res = new Vector3(deltax, deltay, deltaz);
                res.Normalize();
                res *= radiusModifier;

                res += initial;

                data[i] = res;
            }
        }

        /// <summary>
        /// Each component is initial plus (u - 0.5) times width, so values stay within half the
        /// width of initial on each axis.
        /// </summary>
        void GenerateVector3(Vector3[] data, int seed, Vector3 width, Vector3 initial)
        {
            Random r = new Random(seed);

            for (int i = 0; i < data.Length; ++i)
            {
                float deltax = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].X = initial.X + (deltax * width.X);
                float deltay = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].Y= initial.Y + (deltay * width.Y);
                float deltaz = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].Z = initial.Z + (deltaz * width.Z);
            }
        }

        /// <summary>
        /// Unlike PositionEmitter, new positions and velocities are generated and uploaded on every
        /// call.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(FeralTic.DX11.RenderContext context, ParticleEmitterContext emitterContext)
        {
            UpdateBuffers();

            int posseed = Properties.FixedSeed ? Properties.PositionSeed : r.Next();
            int velseed = Properties.FixedSeed ? Properties.VelocitySeed : r.Next();

            GenerateInSphere(posarray, posseed, this.Properties.Radius, this.Properties.Position);
            GenerateVector3(velarray, velseed, this.Properties.VelocityDeviation, this.Properties.Velocity);

            pos.WriteData(context, posarray);
            vel.WriteData(context, velarray);

            ParticleAttribute attributeMask = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Age;

            // Both the technique and the color bit follow the same attribute test, so the pass and
            // the bound targets agree.
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                variableCache.Color.Set(this.Properties.Color);
                attributeMask |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(particleVariableCache, attributeMask);

            variableCache.Count.Set(this.Properties.Count);
            variableCache.EmitPositionBuffer.SetResource(pos.ShaderView);
            variableCache.EmitVelocityBuffer.SetResource(vel.ShaderView);

            // Ceiling division for groups of 8: a Count of 32 gives 4 groups and 33 gives 5. The
            // checked add throws for Count near int.MaxValue.
            int groupCount = checked(this.Properties.Count + 7) / 8;


            this.ShaderInstance.ApplyPass(context, 0);
            context.Context.Dispatch(groupCount, 1, 1);
            context.CleanUpCS();

            // Reports Count as a fixed number; a negative Count throws in the checked cast.
            return ParticleEmitterResult.Static(checked((uint)this.Properties.Count));
        }

        /// <summary>
        /// vel is created alongside pos, so the single check guards both.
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
