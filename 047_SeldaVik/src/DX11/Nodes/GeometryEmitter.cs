/*
 * GPU compute emitter that spawns particles from a structured geometry. OnInitialize builds an
 * immutable buffer of random integers and a binder cache for the shader. Each DoEmit chooses a
 * technique depending on whether the target particles carry color, then binds the count and write
 * targets, the geometry's index-count, position and index buffers, and the random data. It
 * dispatches enough thread groups for Count particles and reports Count as a static emission.
 * Nothing runs until Geometry and its Indices are set.
 */
using System;
using System.Linq;
using EvveTo.Particles;
using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;
using SharpDX.Direct3D11;
using SeldaVik.Core.Maths.Generators;
using EvveTo;
using FeralTic.DX11.Geometry;

namespace SeldaVik.DX11.Nodes
{
    public class GeometryEmitter : AbstractParticleEmitter<GeometryEmitter.GeometryEmitterProperties>
    {
        /// <summary>
        /// Count defaults to 32 particles per emit, VelocityScale to 1 and Color to white;
        /// FixedSeed and Seed start at false and 0.
        /// </summary>
        public class GeometryEmitterProperties : ParticleEmitterProperties
        {            
            public int Count { get; set; }
            [Core.Attributes.Name("Velocity Scale")]
            public float VelocityScale { get; set; }
            public Color4 Color { get; set; }

            [Core.Attributes.Name("Fixed Seed")]
            public bool FixedSeed { get; set; }
            public int Seed { get; set; }


            public GeometryEmitterProperties()
            {
                this.VelocityScale = 1;
                this.Color = Color4.White;
                this.Count = 32;
            }
        }

        /// <summary>
        /// The owning node sets this on each property update; DoEmit returns DidNotRun while it or
        /// its Indices are null.
        /// </summary>
        public StructuredGeometry Geometry { get; set; }


        DX11StructuredBuffer randomindices;
        int[] randomarray;

        protected override string ShaderName
        {
            get { return "GeometryEmitter"; }
        }

        private Random r = new Random();

        public GeometryEmitter()
        {
            this.Properties = new GeometryEmitterProperties();
        }

         /// <summary>
         /// Disposes any earlier random buffer before replacing it, then fills 65536
         /// (ushort.MaxValue + 1) integers with RandomGenerator.GenerateInt and uploads them as an
         /// immutable structured buffer.
         /// </summary>
         private void UpdateBuffers()
         {
             if (this.randomindices != null)
             {
                 this.randomindices.Dispose();
                 this.randomindices = null;
             }
             randomarray = new int[ushort.MaxValue + 1];

             RandomGenerator.GenerateInt(randomarray, 56, 0, 4096000);
             this.randomindices = DX11StructuredBuffer.CreateImmutable<int>(this.device, randomarray);

         }

        protected override void OnInitialize()
        {
            UpdateBuffers();
            // The binder cache is built from ShaderInstance and is what DoEmit passes to
            // BindForWrite.
            this.particleVariableCache = new EvveTo.Particles.ParticleEffectBinderCache(this.ShaderInstance);            
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            this.randomindices.Dispose();
        }

        EvveTo.Particles.ParticleEffectBinderCache particleVariableCache;

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            if (this.Geometry.Indices == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            // Position and velocity are always written; color joins the write mask only when the
            // target particle set has a color attribute, and then the EmitColor technique with the
            // EMITCOLOR constant is used.
            var req = ParticleAttribute.Position | ParticleAttribute.Velocity ;

            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                this.ShaderInstance.SetBySemantic("EMITCOLOR", new Color4(this.Properties.Color));
                req |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }



            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.particleVariableCache, req, false);            
            
            this.ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);
            this.ShaderInstance.SetBySemantic("GEOMETRYINDEXCOUNTERBUFFER", this.Geometry.Indices.IndexCountBuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("GEOMETRYPOSITIONBUFFER", this.Geometry.Vertices.PositionBuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("GEOMETRYINDEXBUFFER", this.Geometry.Indices.IndexReadBuffer.ShaderView);

            this.ShaderInstance.SetBySemantic("RANDOMBUFFER", this.randomindices.ShaderView);
            this.ShaderInstance.SetBySemantic("RANDOMCOUNT", this.randomindices.ElementCount);

            // With FixedSeed, every emit passes the same Seed as RANDOMOFFSET; otherwise a fresh
            // offset from 0 to 499999 is drawn on each call.
            int seed = this.Properties.FixedSeed ? this.Properties.Seed : r.Next(500000);
            this.ShaderInstance.SetBySemantic("RANDOMOFFSET", seed);
            this.ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);

            // Rounds up to whole groups of 32: Count 32 gives 1 group, 33 gives 2, and 0 gives 0.
            int dispatch = (this.Properties.Count + 31) / 32;
        

            this.ShaderInstance.ApplyPass(context, 0);
            context.Context.Dispatch(dispatch, 1, 1);
            context.CleanUpCS();
            return ParticleEmitterResult.Static((uint)this.Properties.Count);
           



           
        }
    }
}
