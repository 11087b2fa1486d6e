/*
 * Emits particles on the GPU from a paired color texture and depth texture, using two compute
 * passes that share one pooled buffer. The "Threshold" pass writes into a pooled counter-mode
 * structured buffer that has one seven-uint slot per color texel. The buffer's hidden counter is
 * then copied into counterbuffer. The "Emit" or "EmitColor" pass reads that buffer, that count and
 * a fixed table of seeded random ints, and writes new particles into the targets bound by the
 * emitter context. The random table and counter buffer live from OnInitialize to OnDispose, while
 * the emit buffer is locked and returned to the pool within each DoEmit call.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{

    public class DefferedEmitter : AbstractParticleEmitter<DefferedEmitter.PropertyBag>
    {
        protected override string ShaderName
        {
            get
            {
                return "DefferedEmitter";
            }
        }

        /// <summary>
        /// Fills every slot of data from a Random seeded with seed, so a given seed always yields
        /// the same sequence. Random.Next treats minidx as inclusive and maxidx as exclusive, so
        /// the default range never produces int.MaxValue. It throws if minidx exceeds maxidx.
        /// </summary>
        public static void GenerateInt(int[] data, int seed, int minidx = 0, int maxidx = int.MaxValue)
        {
            Random r = new Random(seed);
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] = r.Next(minidx, maxidx);
            }
        }
        
        /// <summary>
        /// Unseeded generator used in this class only for RANDOMOFFSET, so each emit starts reading
        /// the fixed random table at a different place.
        /// </summary>
        Random r = new Random();

        /// <summary>
        /// Count sets both the size of the emit dispatch and the particle count reported back. The
        /// other values are passed straight to the threshold pass as shader variables.
        /// </summary>
        public class PropertyBag : ParticleEmitterProperties
        {
            public int Count { get; set; }
            public Matrix Projection { get; set; }
            public float FarPlane { get; set; }
            public IDxTexture2D ColorTexture { get; set; }
            public IDxTexture2D DepthTexture { get; set; }
            public float MinLuma { get; set; }

            public PropertyBag()
            {
                Count = 32;
                FarPlane = 200f;                
                Projection = Matrix.Identity;
                MinLuma = 0.1f;
            }
        }

        public DefferedEmitter()
        {
            this.Properties = new PropertyBag();
        }


        /// <summary>
        /// Built once from 10,000 ints drawn with seed 2, so its contents are the same on every run
        /// and only RANDOMOFFSET varies between emits.
        /// </summary>
        DX11StructuredBuffer randombuffer;
        InstancedIndirectBuffer indirectbuffer;
        /// <summary>
        /// Receives the emit buffer's hidden counter at byte offset 0, and is then bound to the
        /// emit pass as EMITBUFFERCOUNT.
        /// </summary>
        DX11RawBuffer counterbuffer;

        ParticleEffectBinderCache particleVariableCache;

        protected override void OnInitialize()
        {
            // The fixed seed 2 makes the random table reproducible. Changing the size changes
            // RANDOMCOUNT, which the shader receives from ElementCount.
            int[] data = new int[10000];
            GenerateInt(data, 2, 0, int.MaxValue);

            randombuffer = DX11StructuredBuffer.CreateImmutable<int>(device, data);
            indirectbuffer = new InstancedIndirectBuffer(this.device);

            // Sixteen bytes is enough to hold the four-byte count that CopyStructureCount writes
            // at offset 0.
            counterbuffer = DX11RawBuffer.CreateWriteable(this.device, 16, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });

            particleVariableCache = new ParticleEffectBinderCache(this.ShaderInstance);
        }


        protected override ParticleEmitterResult DoEmit(FeralTic.DX11.RenderContext context, ParticleEmitterContext emitterContext)
        {            
            var properties = Properties;
            // Both textures are required; if either is missing, nothing is dispatched and
            // DidNotRun is returned.
            if (properties.ColorTexture == null || properties.DepthTexture == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            IDxTexture2D tex = properties.ColorTexture;
            IDxTexture2D dtx = properties.DepthTexture;

            DX11StructuredBuffer emitbuffer;

            this.ShaderInstance.SelectTechnique("Threshold");
            // One 28-byte element per color texel, so a 1920x1080 texture locks 2,073,600
            // elements. The checked multiply throws instead of wrapping on huge sizes.
            emitbuffer = device.ResourcePool.LockStructuredBuffer(sizeof(uint) * 7, checked(tex.Width * tex.Height), eDxBufferMode.Counter).Element;
            this.ShaderInstance.SetBySemantic("RWEMITBUFFER", emitbuffer.UnorderedView, 0);
            this.ShaderInstance.SetBySemantic("COLORTEXTURE", tex.ShaderView);
            this.ShaderInstance.SetBySemantic("DEPTHTEXTURE", dtx.ShaderView);
            this.ShaderInstance.SetBySemantic("MINIMUMLUMA", properties.MinLuma);
            // Reciprocal sizes: a 1920-wide texture gives 1/1920 for X.
            this.ShaderInstance.SetBySemantic("INVTEXTURESIZE", new Vector2(1.0f / tex.Width, 1.0f / tex.Height));
            this.ShaderInstance.SetBySemantic("FARPLANE", properties.FarPlane);
            this.ShaderInstance.SetBySemantic("PROJECTION", properties.Projection);
            this.ShaderInstance.ApplyPass(context, 0);
            // Ceiling division for 8x8 groups so partial tiles at the edges are covered: a
            // 1001x1001 texture gives (1008/8) = 126 groups on each axis.
            context.Context.Dispatch(checked((tex.Width + 7) / 8), checked((tex.Height + 7) / 8), 1);
            context.CleanUpCS();


            // Must follow the threshold dispatch and precede the emit pass, because the emit pass
            // learns how many entries were written only through counterbuffer.
            context.Context.CopyStructureCount(this.counterbuffer.Buffer, 0, emitbuffer.UnorderedView);


            // Position, Velocity and Age are always written. Color is added only when the target
            // particle set has it, and the chosen technique follows the same test.
            ParticleAttribute attributeMask = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Age;
            
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                attributeMask |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            this.ShaderInstance.SetBySemantic("EMITTERCOUNT", properties.Count);
            this.ShaderInstance.SetBySemantic("RANDOMBUFFER", this.randombuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("RANDOMCOUNT", this.randombuffer.ElementCount);
            // Offset from 0 to 499,999 into the random table, drawn anew each call.
            this.ShaderInstance.SetBySemantic("RANDOMOFFSET", r.Next(500000));
            this.ShaderInstance.SetBySemantic("EMITBUFFER", emitbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("EMITBUFFERCOUNT", this.counterbuffer.ShaderView);


            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(particleVariableCache, attributeMask);

            this.ShaderInstance.ApplyPass(context, 0);
            context.DispatchX(properties.Count, 64);
            context.CleanUpCS();

            // The emit buffer goes back to the pool only after the last pass that reads it has
            // been issued, so another lock cannot receive it while it is still in use.
            device.ResourcePool.Unlock(emitbuffer);

            // Reports Count as a fixed number, independent of how many entries the threshold pass
            // produced. The checked cast throws on a negative Count.
            return ParticleEmitterResult.Static(checked((uint)properties.Count));
        }

        /// <summary>
        /// All three buffers are created together in OnInitialize, so the randombuffer check guards
        /// them all. Nulling them makes a repeated dispose do nothing.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (randombuffer != null)
            {
                randombuffer.Dispose();
                randombuffer = null;

                indirectbuffer.Dispose();
                indirectbuffer = null;

                counterbuffer.Dispose();
                counterbuffer = null;
            }
        }
    }
}
