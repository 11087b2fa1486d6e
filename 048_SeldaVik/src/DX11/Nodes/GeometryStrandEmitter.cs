/*
 * Emits particle strands from the vertices of a structured geometry with the GeometryStrandEmitter
 * compute shader. Each emit needs geometry with index data and a particle system that has a
 * StrandCounter attribute; otherwise it does not run. There are two modes. In the first, a random
 * pick covers StrandCount strands, and the shader is sized by a direct dispatch and a fixed count.
 * In the second, Emit All dispatches indirectly from the geometry's vertex dispatcher and reads
 * the emitted count back from the position counter. Both modes share the strand resolution, strand
 * distance and the vertex, position and normal buffers.
 */
using System;


using FeralTic.DX11;
using FeralTic.DX11.Resources;

using EvveTo.Particles;
using EvveTo;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Maths.Generators;

namespace SeldaVik.DX11.Nodes
{
    public class GeometryStrandEmitter : AbstractParticleEmitter<GeometryStrandEmitter.Props>
    {
        /// <summary>
        /// The Name attributes hold the display labels. With the defaults, one emit reports 32 × 8
        /// = 256 particles.
        /// </summary>
        public class Props :  ParticleEmitterProperties
        {
            [Name("Emit All")]
            public bool FullEmit { get; set; }

            [Name("Strand Count")]
            public int StrandCount { get; set; }
            [Name("Strand Resolution")]
            public int StrandResolution { get; set; }
            [Name("Strand Distance")]
            public float StrandDistance { get; set; }

            /// <summary>
            /// When true, Seed replaces the random offset, so every emit uses the same offset into
            /// the random table.
            /// </summary>
            [Name("Fixed Seed")]
            public bool FixedSeed { get; set; }
            public int Seed { get; set; }

            public Props()
            {
                this.StrandCount = 32;
                this.StrandResolution = 8;
                this.StrandDistance = 0.1f;
                this.FixedSeed = false;
                this.Seed = 0;
                this.FullEmit = false;

            }
        }

        

        /// <summary>
        /// Immutable table of 65536 random integers, used only by the non-indirect Emit technique.
        /// </summary>
        DX11StructuredBuffer randomindices;
        int[] randomarray;

        protected override string ShaderName
        {
            get { return "GeometryStrandEmitter"; }
        }


        public StructuredGeometry Geometry { get; set; }
        

        /// <summary>
        /// Supplies the offset when FixedSeed is off.
        /// </summary>
        Random r = new Random();

        public GeometryStrandEmitter()
        {
            this.Properties = new Props();
        }

        /// <summary>
        /// Disposes the previous buffer before regenerating it. The range passed here differs from
        /// the one FaceEmitter uses.
        /// </summary>
        private void UpdateBuffers()
        {
            if (this.randomindices != null)
            {
                this.randomindices.Dispose();
                this.randomindices = null;
            }
            this.randomarray = new int[65536];
            RandomGenerator.GenerateInt(this.randomarray, 56, 0, 4096000);

            this.randomindices = DX11StructuredBuffer.CreateImmutable<int>(this.device, this.randomarray);
        }

        protected override void OnInitialize()
        {
            this.UpdateBuffers();
        }

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null) return ParticleEmitterResult.DidNotRun();
            if (this.Geometry.Indices == null) return ParticleEmitterResult.DidNotRun();
            // Strands need a per-particle strand counter, so systems without one are skipped.
            if (!emitterContext.HasAttribute(ParticleAttribute.StrandCounter)) return ParticleEmitterResult.DidNotRun();

            var attrs = ParticleAttribute.Position | ParticleAttribute.PositionOld | ParticleAttribute.Velocity | ParticleAttribute.StrandCounter;


            // In indirect mode, STRANDCOUNT, the random table and the offset are not bound,
            // because the strand count comes from the geometry's own dispatch arguments.
            if (this.Properties.FullEmit)
            {
                this.ShaderInstance.SelectTechnique("EmitIndirect");
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
                ShaderInstance.SetBySemantic("STRANDCOUNT", this.Properties.StrandCount);
                ShaderInstance.SetBySemantic("RANDOMBUFFER", this.randomindices.ShaderView);
                ShaderInstance.SetBySemantic("RANDOMCOUNT", this.randomindices.ElementCount);

                // FixedSeed off draws an offset between 0 and 499999 on each emit. FixedSeed on
                // repeats Seed.
                int rseed = this.Properties.FixedSeed ? this.Properties.Seed : this.r.Next(500000);
                ShaderInstance.SetBySemantic("RANDOMOFFSET", rseed);
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);

            // FullEmit is passed here and matches the return below: true pairs with reading the
            // count from the position counter, false with the fixed count.
            emitterContext.BindForWrite(this.ShaderInstance, attrs, this.Properties.FullEmit);

            ShaderInstance.SetBySemantic("STRANDRESOLUTION", this.Properties.StrandResolution);
            ShaderInstance.SetBySemantic("STRANDDISTANCE", this.Properties.StrandDistance);


            ShaderInstance.SetBySemantic("GEOMETRYVERTEXCOUNTERBUFFER", this.Geometry.Vertices.VertexCountBuffer.ShaderView);
            ShaderInstance.SetBySemantic("GEOMETRYPOSITIONBUFFER", this.Geometry.Vertices.PositionBuffer.ShaderView);
            // The normals buffer is bound in both modes.
            ShaderInstance.SetBySemantic("GEOMETRYNORMALBUFFER", this.Geometry.Vertices.NormalsBuffer.ShaderView);

            this.ShaderInstance.ApplyPass(context, 0);

            if (this.Properties.FullEmit)
            {
                // The thread counts come from the argument buffer at offset 0, so the CPU does not
                // know the count. It is read back from the position counter instead.
                context.Context.DispatchIndirect(this.Geometry.VertexDispatcher.ArgumentBuffer, 0);
                context.CleanUpCS();
                return emitterContext.GetPositionCounter();
            }
            else
            {
                // Direct dispatch is sized from StrandCount, with 64 as the second argument.
                context.DispatchX(this.Properties.StrandCount, 64);
                context.CleanUpCS();
                // Each strand yields StrandResolution particles, so 32 strands at 8 gives 256. A
                // negative product makes Convert.ToUInt32 throw OverflowException.
                return ParticleEmitterResult.Static(Convert.ToUInt32(this.Properties.StrandCount * this.Properties.StrandResolution));
            }
        }

    }
}
