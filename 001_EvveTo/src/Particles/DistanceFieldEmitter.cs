/*
 * Emits particles on the GPU from a 3D distance-field texture in two compute passes. The
 * "Threshold" pass compares voxels against Threshold and writes into a pooled counter-mode
 * structured buffer that has one three-uint slot per voxel. That buffer's hidden count is then
 * copied into counterbuffer. The "Emit" or "EmitColor" pass reads the buffer, the count, a fixed
 * seeded random table and the SDF transform to write new particles through the emitter context.
 * The random table and counter buffer are created in OnInitialize and released in OnDispose, while
 * the emit buffer is locked and unlocked within each DoEmit.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class DistanceFieldEmitter : AbstractParticleEmitter<DistanceFieldEmitter.DistanceFieldEmitterProperties>
    {
        protected override string ShaderName
        {
            get
            {
                return "SdfEmitter";
            }
        }
        
        /// <summary>
        /// Unseeded generator used only for the per-call RANDOMOFFSET into the fixed random table.
        /// </summary>
        Random r = new Random();

        /// <summary>
        /// Threshold goes to the shader as DISTANCETHRESHOLD and Transform as SDFTRANSFORM. Color
        /// is sent only when the particle set has a color attribute.
        /// </summary>
        public class DistanceFieldEmitterProperties : ParticleEmitterProperties
        {
            public int Count { get; set; }
            public float Threshold { get; set; }
            public Color4 Color { get; set; }
            public IDxTexture3D  Texture { get; set; }
            public Matrix Transform { get; set; }
            
            public DistanceFieldEmitterProperties()
            {
                Count = 32;
                Threshold = 0f;
                Color = Color4.White;
                Transform = Matrix.Identity;
            }
        }

        public DistanceFieldEmitter()
        {
            this.Properties = new DistanceFieldEmitterProperties();
        }

        /// <summary>
        /// Deterministic fill: the same seed always gives the same array. The upper bound is
        /// exclusive, and minidx greater than maxidx throws.
        /// </summary>
        public static void GenerateInt(int[] data, int seed, int minidx = 0, int maxidx = int.MaxValue)
        {
            Random r = new Random(seed);
            for (int i=0; i<data.Length; ++i)
            {
                data[i] = r.Next(minidx, maxidx);
            }
        }

        DX11StructuredBuffer randombuffer;
        InstancedIndirectBuffer indirectbuffer;
        DX11RawBuffer counterbuffer;

        ParticleEffectBinderCache particleVariableCache;

        protected override void OnInitialize()
        {
            // 300,000 ints from the fixed seed 2 give a table that is identical on every run;
            // RANDOMCOUNT reports its length to the shader.
            int[] data = new int[300000];
            GenerateInt(data, 2, 0, int.MaxValue);

            randombuffer = DX11StructuredBuffer.CreateImmutable<int>(device, data);
            indirectbuffer = new InstancedIndirectBuffer(this.device);

            // The sixteen-byte raw buffer holds the copied voxel count at offset 0.
            counterbuffer = DX11RawBuffer.CreateWriteable(this.device, 16, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });

            particleVariableCache = new ParticleEffectBinderCache(this.ShaderInstance);
        }


        protected override ParticleEmitterResult DoEmit(FeralTic.DX11.RenderContext context, ParticleEmitterContext emitterContext)
        {            
            var properties = Properties;
            // Without a volume texture, nothing is dispatched and DidNotRun is returned.
            if (properties.Texture == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            IDxTexture3D tex = properties.Texture;

            DX11StructuredBuffer emitbuffer;

            this.ShaderInstance.SelectTechnique("Threshold");
            // One 12-byte element per voxel, so a 64x64x64 volume locks 262,144 elements. The
            // checked product throws on overflow.
            emitbuffer = device.ResourcePool.LockStructuredBuffer(sizeof(uint) * 3, checked(tex.Width * tex.Height * tex.Depth), eDxBufferMode.Counter).Element;
            this.ShaderInstance.SetBySemantic("RWEMITBUFFER", emitbuffer.UnorderedView, 0);
            this.ShaderInstance.SetBySemantic("TEXTURE", tex.ShaderView);
            this.ShaderInstance.SetBySemantic("DISTANCETHRESHOLD", properties.Threshold);
            this.ShaderInstance.SetBySemantic("INVERSETEXTURESIZE", new Vector3(1.0f / tex.Width, 1.0f / tex.Height, 1.0f / tex.Depth));
            this.ShaderInstance.ApplyPass(context, 0);
            // Ceiling division for 16x16x4 groups: a 64x64x64 volume gives 4, 4 and 16 groups,
            // while a width of 65 gives 5.
            context.Context.Dispatch(checked((tex.Width + 15) / 16), checked((tex.Height + 15) / 16), checked((tex.Depth + 3) / 4));
            context.CleanUpCS();


            // Copies the count of entries written by the threshold pass; this must run before the
            // emit pass reads EMITBUFFERCOUNT.
            context.Context.CopyStructureCount(this.counterbuffer.Buffer, 0, emitbuffer.UnorderedView);


            ParticleAttribute attributeMask = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Age;
            
            // EMITCOLOR is set only on the color path, and the color bit is added to the mask so
            // the binder exposes the color target.
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                this.ShaderInstance.SetBySemantic("EMITCOLOR", properties.Color);
                attributeMask |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(particleVariableCache, attributeMask);

            this.ShaderInstance.SetBySemantic("EMITTERCOUNT", properties.Count);
            this.ShaderInstance.SetBySemantic("RANDOMBUFFER", this.randombuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("RANDOMCOUNT", this.randombuffer.ElementCount);
            // Random start offset from 0 to 499,999, chosen anew each emit.
            this.ShaderInstance.SetBySemantic("RANDOMOFFSET", r.Next(500000));
            this.ShaderInstance.SetBySemantic("EMITBUFFER", emitbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("EMITBUFFERCOUNT", this.counterbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("SDFTRANSFORM", properties.Transform);
            

            this.ShaderInstance.ApplyPass(context, 0);
            context.DispatchX(properties.Count, 64);
            context.CleanUpCS();

            // Unlocks only after the emit pass that reads the buffer has been issued.
            device.ResourcePool.Unlock(emitbuffer);

            // Reports Count as a fixed number rather than the voxel count; a negative Count throws
            // in the checked cast.
            return ParticleEmitterResult.Static(checked((uint)properties.Count));
        }

        /// <summary>
        /// The three long-lived buffers are made together, so the single null check covers all of
        /// them and makes a second dispose harmless.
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
