/*
 * Each emit runs two compute passes. First, Threshold appends the texels that qualify to a pooled
 * candidate buffer that has a counter. Then Emit or EmitColor spawns Count particles, reading the
 * candidate count from a GPU buffer. The candidate buffer is borrowed from the device pool and
 * returned at the end of each emit. The raw counter buffer lives from OnInitialize to OnDispose.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace EvveTo.Particles
{
    /// <summary>
    /// Emits Count particles from random texels of a texture whose weighted color is above
    /// Threshold. Texel coordinates span the unit square on XY, placed by Transform.
    /// </summary>
    public class TextureEmitter : AbstractParticleEmitter<TextureEmitter.TextureEmitterProperties>
    {
        protected override string ShaderName
        {
            get
            {
                return "TextureEmitter";
            }
        }

        public class TextureEmitterProperties : ParticleEmitterProperties
        {
            public int Count { get; set; }
            public float Threshold { get; set; }
            [Name("Color Weight")]
            public Color4 ColorWeight { get; set; }
            [Ignore]
            public IDxTexture2D Texture { get; set; }
            [Ignore]
            public Matrix Transform { get; set; }

            public TextureEmitterProperties()
            {
                Count = 32;
                Threshold = 0.5f;
                ColorWeight = new Color4(1.0f, 1.0f, 1.0f, 0.0f);
                Transform = Matrix.Identity;
            }
        }

        public TextureEmitter()
        {
            this.Properties = new TextureEmitterProperties();
        }

        /// <summary>
        /// One generator per emitter; a fresh value is sent as RANDOMSEED on every emit.
        /// </summary>
        Random random = new Random();
        DX11RawBuffer counterbuffer;

        protected override void OnInitialize()
        {
            // 16 bytes is enough for the 32-bit structure count that CopyStructureCount writes at
            // offset 0.
            counterbuffer = DX11RawBuffer.CreateWriteable(this.device, 16, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });
        }

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            var properties = Properties;
            if (properties.Texture == null || properties.Count <= 0)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            //Candidate texels: one uint2 a texel at most
            var candidates = device.ResourcePool.LockStructuredBuffer(sizeof(uint) * 2, checked(properties.Texture.Width * properties.Texture.Height), eDxBufferMode.Counter).Element;

            // The candidate size Width*Height is computed checked, so an overflowing size throws
            // instead of wrapping; a 1024x1024 texture gives 1048576 slots of 8 bytes.
            this.ShaderInstance.SelectTechnique("Threshold");
            this.ShaderInstance.SetBySemantic("RWEMITBUFFER", candidates.UnorderedView, 0);
            this.ShaderInstance.SetBySemantic("TEXTURE", properties.Texture.ShaderView);
            this.ShaderInstance.SetBySemantic("THRESHOLD", properties.Threshold);
            this.ShaderInstance.SetBySemantic("COLORWEIGHT", properties.ColorWeight);
            this.ShaderInstance.ApplyPass(context, 0);
            // Groups of 8x8 are rounded up: a 100x50 texture gives 13x7 groups, which cover 104x56
            // threads.
            context.Context.Dispatch((properties.Texture.Width + 7) / 8, (properties.Texture.Height + 7) / 8, 1);
            context.CleanUpCS();

            // Copies the candidate buffer's hidden append counter into counterbuffer on the GPU,
            // so the emit pass reads the candidate count with no CPU readback.
            context.Context.CopyStructureCount(this.counterbuffer.Buffer, 0, candidates.UnorderedView);

            //Emit
            ParticleAttribute attributeMask = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Age;

            // Color is written only when the system stores it, which selects the matching
            // technique and widens the write mask.
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                attributeMask |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.ShaderInstance, attributeMask);
            this.ShaderInstance.SetBySemantic("EMITTERCOUNT", properties.Count);
            this.ShaderInstance.SetBySemantic("EMITBUFFER", candidates.ShaderView);
            this.ShaderInstance.SetBySemantic("EMITBUFFERCOUNT", this.counterbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("TEXTURE", properties.Texture.ShaderView);
            this.ShaderInstance.SetBySemantic("INVERSETEXTURESIZE", new Vector2(1.0f / properties.Texture.Width, 1.0f / properties.Texture.Height));
            this.ShaderInstance.SetBySemantic("EMITTRANSFORM", properties.Transform);
            this.ShaderInstance.SetBySemantic("RANDOMSEED", random.Next());
            this.ShaderInstance.ApplyPass(context, 0);
            // One thread per particle in groups of 64: a Count of 100 gives 2 groups.
            context.Context.Dispatch((properties.Count + 63) / 64, 1, 1);
            context.CleanUpCS();

            // Unlocked only after both passes have been recorded, since the emit pass reads the
            // candidates.
            device.ResourcePool.Unlock(candidates);

            // Reports Count as a fixed number emitted, however many candidates passed the
            // threshold.
            return ParticleEmitterResult.Static((uint)properties.Count);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // The null check lets OnDispose run even if OnInitialize never did, and nulling the
            // field makes a second call skip the dispose.
            if (counterbuffer != null)
            {
                counterbuffer.Dispose();
                counterbuffer = null;
            }
        }
    }
}
