/*
 * Compute emitter that spawns particles from a 3D distance volume in two passes. The Threshold
 * pass reads the texture against DISTANCETHRESHOLD and appends three-float entries to a pooled
 * append buffer. The entry count is copied on the GPU into a raw buffer. The emit pass then binds
 * those entries, their count, the random data and SDFTRANSFORM, and dispatches groups for Count
 * particles.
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

namespace SeldaVik.DX11.Nodes
{
    public class SdfEmitter : AbstractParticleEmitter<SdfEmitter.SdfEmitterProperties>
    {
        public class SdfEmitterProperties : ParticleEmitterProperties
        {            
            /// <summary>
            /// Count defaults to 32 and Color to white; Threshold stays 0 until set.
            /// </summary>
            public int Count { get; set; }
            public Color4 Color { get; set; }
            public float Threshold { get; set; }


            public SdfEmitterProperties()
            {
                this.Count = 32;
                this.Color = SharpDX.Color.White;
            }
        }

        /// <summary>
        /// The owning node sets both on each update; DoEmit does nothing while Volume is null.
        /// </summary>
        public IDxTexture3D Volume { get; set; }
        public Matrix Trasnform { get; set; }

        DX11StructuredBuffer randombuffer;
        InstancedIndirectBuffer indirectbuffer;
        DX11RawBuffer counterbuffer;

        protected override string ShaderName
        {
            get { return "SdfEmitter"; }
        }

        private Random r = new Random();

        public SdfEmitter()
        {
            this.Properties = new SdfEmitterProperties();
        }

        

        protected override void OnInitialize()
        {
            // 300000 random integers are uploaded once as an immutable buffer; the 16-byte raw
            // counter buffer receives the append count on each emit.
            int[] randomarray = new int[3 * 100000];
            RandomGenerator.GenerateInt(randomarray, 2, 0, int.MaxValue);
            this.randombuffer = DX11StructuredBuffer.CreateImmutable<int>(this.device, randomarray);
            this.indirectbuffer = new InstancedIndirectBuffer(this.device);
            this.counterbuffer = DX11RawBuffer.CreateWriteable(this.device, sizeof(int) * 4, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            this.randombuffer.Dispose();
            this.indirectbuffer.Dispose();
            this.counterbuffer.Dispose();
        }

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Volume == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            var volume = this.Volume;
            

            // The stride is three floats (12 bytes) with one element per voxel, so a 64×64×64
            // volume requests 262144 entries; the buffer is locked from the device pool for this
            // emit only.
            var countResource = this.device.ResourcePool.LockStructuredBuffer(sizeof(float) * 3, volume.Width * volume.Height * volume.Depth, eDxBufferMode.Append);
            var countBuffer = countResource.Element;

            //check for candidate
            this.ShaderInstance.SelectTechnique("Threshold");
            this.ShaderInstance.SetBySemantic("RWEMITBUFFER", countBuffer.UnorderedView, 0);
            this.ShaderInstance.SetBySemantic("TEXTURE", volume.ShaderView);
            this.ShaderInstance.SetBySemantic("DISTANCETHRESHOLD", this.Properties.Threshold);
            this.ShaderInstance.SetBySemantic("INVERSETEXTURESIZE", new Vector3(1.0f / volume.Width, 1.0f / volume.Height, 1.0f / volume.Depth));
            this.ShaderInstance.ApplyPass(context, 0);
            // Integer division: a 64×64×64 volume gives 4×4×16 thread groups.
            context.Context.Dispatch(volume.Width / 16, volume.Height / 16, volume.Depth / 4);
            context.CleanUpCS();

            
            // Copies the append buffer's hidden counter into the start of counterbuffer on the
            // GPU, so the emit pass can read how many entries were appended without a CPU
            // readback.
            context.Context.CopyStructureCount(this.counterbuffer.Buffer, 0, countBuffer.UnorderedView);


            //emit
            var req = ParticleAttribute.Position | ParticleAttribute.Velocity;

            // Color is written, and EmitColor selected, only when the target particles carry a
            // color attribute.
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");

                this.ShaderInstance.SetBySemantic("EMITCOLOR", this.Properties.Color);
                req |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.ShaderInstance, req, false);
            this.ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);
            this.ShaderInstance.SetBySemantic("RANDOMBUFFER", this.randombuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("RANDOMCOUNT", this.randombuffer.ElementCount);
            // A fresh offset from 0 to 499999 is drawn on every emit.
            this.ShaderInstance.SetBySemantic("RANDOMOFFSET", r.Next(500000));
            this.ShaderInstance.SetBySemantic("EMITBUFFER", countBuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("EMITBUFFERCOUNT", this.counterbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("SDFTRANSFORM", this.Trasnform);
            
            
            // Rounds up to whole groups of 64: Count 32 gives 1 group, 100 gives 2.
            int dispatch = (this.Properties.Count + 63) / 64;
            this.ShaderInstance.ApplyPass(context, 0);
            context.Context.Dispatch(dispatch, 1, 1);
            context.CleanUpCS();

            // Released only after both dispatches, because the emit pass still binds this buffer
            // as EMITBUFFER.
            this.device.ResourcePool.Unlock(countBuffer);
            return ParticleEmitterResult.Static((uint)this.Properties.Count);
           



           
        }
    }
}
