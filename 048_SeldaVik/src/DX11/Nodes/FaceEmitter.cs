/*
 * Emits particles on the GPU by running the FaceEmitter compute shader over the index and position
 * buffers of a structured geometry. OnInitialize builds a table of random integers once. Each
 * DoEmit then binds the particle buffers, the geometry buffers, that table and a new random
 * offset, dispatches thread groups of 32 to cover the requested count, and reports a fixed
 * particle count back. It does not run when no geometry or no index data is set. When the particle
 * system carries a Color attribute, a second technique also writes a constant colour.
 */
using System;
using System.Linq;

using SD11=SharpDX.Direct3D11;
using SDX=SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using EvveTo.Particles;
using EvveTo;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.DX11.Geometry;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.Maths.Generators;

namespace SeldaVik.DX11.Nodes
{
    public class FaceEmitter : AbstractParticleEmitter<FaceEmitter.FaceEmitterProperties>
    {
        /// <summary>
        /// Holds the per-emit settings, which the node refreshes before each emit.
        /// </summary>
        public class FaceEmitterProperties :  ParticleEmitterProperties
        {
            /// <summary>
            /// Count defaults to 0 here, which dispatches no thread groups and reports 0 particles.
            /// </summary>
            public int Count { get; set; }     
            public float VelocityScale { get; set; }
            public SDX.Color4 Color { get; set; }
            public FaceEmitterProperties()
            {
                this.VelocityScale = 1.0f;
                this.Color = SharpDX.Color4.White;
            }
        }

        /// <summary>
        /// Immutable GPU copy of randomarray, bound as RANDOMBUFFER. An immutable buffer cannot be
        /// changed in place, so new values need a new buffer.
        /// </summary>
        DX11StructuredBuffer randomindices;

        int[] randomarray;

        protected override string ShaderName
        {
            get { return "FaceEmitter"; }
        }


        public SeldaVik.Core.DX11.Rendering.StructuredGeometry Geometry { get; set; }


        /// <summary>
        /// Supplies a new RANDOMOFFSET on each emit.
        /// </summary>
        Random r = new Random();

        public FaceEmitter()
        {
            this.Properties = new FaceEmitterProperties();
        }

        /// <summary>
        /// Disposes any earlier buffer before building the new one, so repeated calls do not leave
        /// GPU buffers behind.
        /// </summary>
        private void UpdateBuffers()
        {
            if (this.randomindices != null)
            {
                this.randomindices.Dispose();
                this.randomindices = null;
            }
            // The table holds 65536 entries, and RANDOMCOUNT passes that element count to the
            // shader.
            this.randomarray = new int[65536];
            RandomGenerator.GenerateInt(this.randomarray, 56, 0, 512000);

            this.randomindices = DX11StructuredBuffer.CreateImmutable<int>(device, this.randomarray);
        }

        protected override void OnInitialize()
        {
            this.UpdateBuffers();
        }

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            // Both checks are needed because the index buffers are read below.
            if (this.Geometry == null) return ParticleEmitterResult.DidNotRun();
            if (this.Geometry.Indices == null) return ParticleEmitterResult.DidNotRun();

            // Position, old position and velocity are always written. Color is added only when the
            // particle system has it.
            var attrs = ParticleAttribute.Position | ParticleAttribute.PositionOld | ParticleAttribute.Velocity;


            if(emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                // Rebuilds the property colour through Vector4 into a new Color4 with the same
                // components.
                ShaderInstance.SetBySemantic("EMITCOLOR",new SharpDX.Color4((SDX.Vector4)this.Properties.Color));
                attrs |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);

            // False goes with the fixed count returned at the end. The strand emitter passes true
            // only on its path that reads the count back from the position counter.
            emitterContext.BindForWrite(this.ShaderInstance, attrs, false);


            ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);

            ShaderInstance.SetBySemantic("GEOMETRYINDEXCOUNTERBUFFER", this.Geometry.Indices.IndexCountBuffer.ShaderView);
            ShaderInstance.SetBySemantic("GEOMETRYPOSITIONBUFFER", this.Geometry.Vertices.PositionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("GEOMETRYINDEXBUFFER", this.Geometry.Indices.IndexReadBuffer.ShaderView);
            ShaderInstance.SetBySemantic("RANDOMBUFFER", this.randomindices.ShaderView);
            ShaderInstance.SetBySemantic("RANDOMCOUNT", this.randomindices.ElementCount);
            // Draws a new offset between 0 and 499999 on every emit.
            ShaderInstance.SetBySemantic("RANDOMOFFSET", this.r.Next(500000));




            ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);

            // Rounds up to whole groups of 32. For example, Count 100 gives (100 + 31) / 32 = 4
            // groups, which is 128 threads. EMITTERCOUNT above still carries the exact count of
            // 100.
            int groupcount = (this.Properties.Count + 31) / 32;

            // Comes after every binding and value above, and before the dispatch that uses them.
            this.ShaderInstance.ApplyPass(context, 0);

            context.Context.Dispatch(groupcount,1, 1);

            // Releases the compute-stage bindings once the dispatch is issued.
            context.CleanUpCS();

            // Reports three particles per Count, so Count 32 gives 96. A negative Count makes
            // Convert.ToUInt32 throw OverflowException.
            return ParticleEmitterResult.Static(Convert.ToUInt32(this.Properties.Count * 3));

        }

    }
}
