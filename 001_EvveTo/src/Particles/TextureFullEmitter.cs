/*
 * Emits particles from a 2D texture using three compute passes, with the final dispatch size
 * decided on the GPU. The "Threshold" pass writes into a pooled counter-mode buffer that has one
 * seven-uint slot per texel, and its hidden count is copied into counterbuffer. An
 * "UpdateDispatchCall" pass, run as a single group, turns that count and Coverage into dispatch
 * arguments. The emit pass is then dispatched indirectly from those arguments. The result points
 * at counterbuffer rather than giving a CPU-side count, so the CPU never has to read the count
 * back.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class TextureFullEmitter : AbstractParticleEmitter<TextureFullEmitter.TextureEmitterProperties>
    {
        protected override string ShaderName
        {
            get
            {
                return "TextureFullEmitter";
            }
        }


        /// <summary>
        /// There is no Count property; the emit size comes from the threshold results. Coverage is
        /// sent as EMITPERCENT to all three passes.
        /// </summary>
        public class TextureEmitterProperties : ParticleEmitterProperties
        {            
            public float Threshold { get; set; }
            public float ZScale { get; set; }
            public float ZCenter { get; set; }
            public float Coverage { get; set; }
            public IDxTexture2D Texture { get; set; }

            public TextureEmitterProperties()
            {
                Threshold = 0.5f;
                ZCenter = 0.5f;
                ZScale = 1.0f;
                Coverage = 1.0f;
            }
        }

        public TextureFullEmitter()
        {
            this.Properties = new TextureEmitterProperties();
        }

        
        /// <summary>
        /// Holds the threshold count at offset 0. It feeds both later passes and is also returned
        /// as the result's count source.
        /// </summary>
        DX11RawBuffer counterbuffer;
        DispatchIndirectBuffer dispatchBuffer;

        ParticleEffectBinderCache particleVariableCache;

        protected override void OnInitialize()
        {            
            counterbuffer = DX11RawBuffer.CreateWriteable(this.device, 16, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });
            dispatchBuffer = new DispatchIndirectBuffer(device);
            particleVariableCache = new ParticleEffectBinderCache(this.ShaderInstance);
        }
        

        protected override ParticleEmitterResult DoEmit(FeralTic.DX11.RenderContext context, ParticleEmitterContext emitterContext)
        {            
            var properties = Properties;
            if (properties.Texture == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            DX11StructuredBuffer emitbuffer;

            //Select Threshold

            this.ShaderInstance.SelectTechnique("Threshold");

            // One 28-byte element per texel, so a 1024x768 texture locks 786,432 elements. The
            // checked multiply throws on overflow.
            emitbuffer = device.ResourcePool.LockStructuredBuffer(sizeof(uint) * 7, checked(properties.Texture.Width * properties.Texture.Height), eDxBufferMode.Counter).Element;
            this.ShaderInstance.SetBySemantic("RWEMITBUFFER", emitbuffer.UnorderedView, 0);
            this.ShaderInstance.SetBySemantic("TEXTURE", properties.Texture.ShaderView);
            this.ShaderInstance.SetBySemantic("THRESHOLD", properties.Threshold);
            // Despite the semantic name, reciprocal sizes are passed: 1024 wide gives 1/1024.
            this.ShaderInstance.SetBySemantic("TEXTURESIZE", new Vector2(1.0f / (float)properties.Texture.Width, 1.0f / (float)properties.Texture.Height));
            this.ShaderInstance.SetBySemantic("ZCENTER", properties.ZCenter);
            this.ShaderInstance.SetBySemantic("ZSCALE", properties.ZScale);
            this.ShaderInstance.SetBySemantic("EMITPERCENT", properties.Coverage);

            this.ShaderInstance.ApplyPass(context, 0);
            // Integer division by 4: a 1024x768 texture gives 256x192 groups.
            context.Context.Dispatch(properties.Texture.Width / 4, properties.Texture.Height / 4, 1);
            context.CleanUpCS();

            // Must follow the threshold dispatch, because the dispatch-argument pass reads this
            // count.
            context.Context.CopyStructureCount(this.counterbuffer.Buffer, 0, emitbuffer.UnorderedView);
            
            // A single group computes the emit dispatch arguments on the GPU from the count and
            // Coverage.
            this.ShaderInstance.SelectTechnique("UpdateDispatchCall");
            this.ShaderInstance.SetBySemantic("EMITBUFFERCOUNT", this.counterbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("RWDISPATCHBUFFER", this.dispatchBuffer.WriteBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("EMITPERCENT", properties.Coverage);

            this.ShaderInstance.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();



            // Moves the freshly written arguments into the argument buffer; this must precede
            // DispatchIndirect.
            dispatchBuffer.UpdateArgumentBuffer(context);


            //Emit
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

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(particleVariableCache, attributeMask);

            // The emit pass reads the same threshold output, count and Coverage as the argument
            // pass.
            this.ShaderInstance.SetBySemantic("EMITBUFFER", emitbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("EMITBUFFERCOUNT", this.counterbuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("EMITPERCENT", properties.Coverage);

            this.ShaderInstance.ApplyPass(context, 0);
            // Group counts are taken from ArgumentBuffer at offset 0.
            context.Context.DispatchIndirect(this.dispatchBuffer.ArgumentBuffer, 0);
            context.CleanUpCS();
            // The pooled buffer is released only after the last pass that reads it.
            device.ResourcePool.Unlock(emitbuffer);

            // The count is given as a GPU location: offset 0 of counterbuffer, which holds the
            // copied threshold count.
            return ParticleEmitterResult.Buffer(this.counterbuffer.Buffer, 0);
        }

        /// <summary>
        /// dispatchBuffer is created alongside counterbuffer, so the single check covers both and
        /// repeat calls do nothing.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (counterbuffer != null)
            {
                this.dispatchBuffer.Dispose();
                this.dispatchBuffer = null;

                counterbuffer.Dispose();
                counterbuffer = null;
            }
        }
    }
}
