/*
 * Emits particles from cells of a 3D distance volume selected by a threshold pass, using two
 * compute passes per emit call. OnInitialize creates an immutable buffer of random integers, an
 * indirect buffer and a small raw counter buffer. DoEmit runs the Threshold technique over the
 * volume into a pooled append buffer, copies that buffer's count into the counter buffer, then
 * runs Emit or EmitColor. That pass reads the appended entries, the random buffer and the
 * transform to write initial position, position, velocity and optionally colour for Count
 * particles from the system's emit offset. The pooled buffer is locked and unlocked within each
 * call.
 */
namespace SeldaVik.DX11.Nodes
{
    using System;
    using System.Linq;

    using SharpDX;
    using SharpDX.Direct3D11;    

    using EvveTo;
    using EvveTo.Particles;

    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.Core.Maths;

    public class SdfEmitter : AbstractParticleEmitter<SdfEmitter.SdfEmitterProperties>
    {
        DX11StructuredBuffer randombuffer;
        InstancedIndirectBuffer indirectbuffer;
        DX11RawBuffer counterbuffer;
        
        /// <summary>
        /// Set by the owning node before each emit; while it is null DoEmit emits nothing and
        /// returns 0.
        /// </summary>
        public IDxTexture3D Volume { get; set; }
        /// <summary>
        /// Bound as SDFTRANSFORM in the emit pass; the node sets identity when no transform is
        /// connected.
        /// </summary>
        public Matrix Trasnform { get; set; }
        protected override string ShaderName
        {
            get { return "SdfEmitter"; }
        }
        public override bool IsIndirect
        {
            get { return false; }
        }

        Random r = new Random();

        public SdfEmitter()
        {
            this.Properties = new SdfEmitterProperties();
        }

        protected override void OnInitialize()
        {
            // The array is filled once by RandomGenerator and uploaded to an immutable buffer that
            // every emit call reads from a per-call offset.
            int[] numbers = new int[300000];
            RandomGenerator.GenerateInt(numbers, 2, 0, int.MaxValue);

            this.randombuffer = DX11StructuredBuffer.CreateImmutable<int>(this.device, numbers);

            this.indirectbuffer = new InstancedIndirectBuffer(this.device);

            // 16-byte raw buffer in count mode; it receives the append buffer's structure count,
            // so the emit pass can read how many entries the threshold pass produced.
            this.counterbuffer = DX11RawBuffer.CreateWriteable(this.device, 16, new RawBufferBindings
            {
                WriteMode = eRawBufferWriteMode.Count,
            });
        }

        protected override int DoEmit(RenderContext context, ParticleSystem particles)
        {
            if (this.Volume == null)
                return 0;

            IDxTexture3D volume = this.Volume;
            // Sized for one 12-byte element per voxel, so it holds every voxel passing: a 64x64x64
            // volume gives 262144 elements.
            DX11StructuredBuffer emit = this.device.ResourcePool.LockStructuredBuffer(12, volume.Width * volume.Height * volume.Depth, eDxBufferMode.Append).Element;

            //Get Null sdf points
            this.ShaderInstance.SelectTechnique("Threshold");
            this.ShaderInstance.SetBySemantic("RWEMITBUFFER", emit.UnorderedView, 0);
            this.ShaderInstance.SetBySemantic("TEXTURE", volume.ShaderView);
            this.ShaderInstance.SetBySemantic("DISTANCETHRESHOLD", this.Properties.Threshold);
            this.ShaderInstance.SetBySemantic("INVERSETEXTURESIZE", new Vector3(1.0f / volume.Width, 1.0f / volume.Height, 1.0f / volume.Depth));

            this.ShaderInstance.ApplyPass(context, 0);
            // The group counts divide the volume by 16, 16 and 4 per axis: 64x64x64 gives 4x4x16
            // groups; integer division drops any remainder.
            context.Context.Dispatch((volume.Width / 16), (volume.Height / 16), (volume.Depth / 4));
            // Clears the compute bindings between the passes, before the append buffer is read in
            // the emit pass.
            context.CleanUpCS();

            // Copying the append count into the counter buffer on the GPU lets the emit pass read
            // how many points were found without a CPU readback.
            context.Context.CopyStructureCount(this.counterbuffer.Buffer, 0, emit.UnorderedView);

            //Emit particles
            if (particles.Properties.EnableColor)
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                this.ShaderInstance.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);
                this.ShaderInstance.SetBySemantic("EMITCOLOR", this.Properties.Color);
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            this.ShaderInstance.SetBySemantic("PARTICLEOFFSET", particles.CurrentEmitOffset);
            this.ShaderInstance.SetBySemantic("PARTICLECOUNT", particles.ParticleCount);
            this.ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);

            this.ShaderInstance.SetBySemantic("RANDOMBUFFER", this.randombuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("RANDOMCOUNT", this.randombuffer.ElementCount);
            // A new random start index per call makes successive emits sample different parts of
            // the random buffer.
            this.ShaderInstance.SetBySemantic("RANDOMOFFSET", this.r.Next(500000));
            this.ShaderInstance.SetBySemantic("EMITBUFFER", emit.ShaderView);

            this.ShaderInstance.SetBySemantic("EMITBUFFERCOUNT", this.counterbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("RWINITIALPOSITIONBUFFER", particles.InitialPositionBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", particles.PositionBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("RWVELOCITYBUFFER", particles.VelocityBuffer.UnorderedView);

            this.ShaderInstance.SetBySemantic("SDFTRANSFORM", this.Trasnform);

            this.ShaderInstance.ApplyPass(context, 0);
            // One group per 64 particles, rounded up: Count 100 gives (100+63)/64 = 2 groups, and
            // Count 0 gives 0.
            int dispatch = (this.Properties.Count + 63) / 64; //64 TGroupSize
            context.Context.Dispatch(dispatch, 1, 1);
            context.CleanUpCS();

            // The pooled buffer goes back to the pool only after both passes have been recorded.
            this.device.ResourcePool.Unlock(emit);

            // Reports the requested Count, not the number of points the threshold pass found.
            return this.Properties.Count;
        }

        public class SdfEmitterProperties : ParticleEmitterProperties
        {
            public int Count { get; set; }
            public Color4 Color { get; set; }
            public float Threshold { get; set; }

            public SdfEmitterProperties()
            {
                // Threshold is not set here and keeps its default of 0.
                this.Count = 32;
                this.Color = (Color4)SharpDX.Color.White;
            }
        }
    }
}
