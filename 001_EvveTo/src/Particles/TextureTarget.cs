/*
 * Emits particle initial positions from the pixels of a texture through a three-stage GPU
 * pipeline. First, the Threshold pass writes candidate entries into a pooled counter buffer, with
 * one slot per pixel. The hidden counter of that buffer is copied into a small raw buffer. Second,
 * the UpdateDispatchCall pass turns that count into indirect dispatch arguments. Third, the Emit
 * pass runs through DispatchIndirect and writes InitialPosition, so the CPU never reads the count
 * back. The raw and indirect buffers are created in OnInitialize and released in OnDispose. The
 * emit buffer is locked from the device pool for each call and unlocked at the end.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX.Direct3D11;
using SharpDX;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class TextureTarget : AbstractParticleBehaviour<TextureTarget.TextureTargetProperties>
    {
        #region Props 
        public class TextureTargetProperties : ParticleBehaviourProperties
        {
            public float Threshold{ get; set; }
            public float ZScale { get; set; }
            public float ZCenter { get; set; }
            
            [Ignore]
            public Matrix WorldTransform;

            [Ignore]
            public IDxTexture2D Texture { get; set; }

            public TextureTargetProperties()
            {
                this.Threshold = 0.5f;
                // The defaults are Threshold 0.5, ZCenter 0.5 and ZScale 1.
                this.ZCenter = 0.5f;
                this.ZScale = 1f;
                this.WorldTransform = SharpDX.Matrix.Identity;
            }
        }
        #endregion
        /// <summary>
        /// A 16-byte writeable raw buffer that receives the emit buffer's counter value at offset
        /// 0.
        /// </summary>
        private DX11RawBuffer counterbuffer;
        private DispatchIndirectBuffer dispatchBuffer;
        #region Internal 
        /// <summary>
        /// Holds all three technique passes and their variables. The passes are run in a fixed
        /// order from DoApply, not through the default pass.
        /// </summary>
        private class ShaderVariableCache
        {

            public EffectUnorderedAccessViewVariable RWEmitBuffer;
            public EffectShaderResourceVariable Texture;
            public EffectScalarVariable Threshold;
            public EffectVectorVariable TextureSize;
            public EffectScalarVariable ZCenter;
            public EffectScalarVariable ZScale;
            public EffectMatrixVariable WorldTransform;

            public EffectShaderResourceVariable EmitBuffer;
            public EffectShaderResourceVariable EmitBufferCount;
            public EffectUnorderedAccessViewVariable RWDispatchBuffer;

            public EffectPass ThresholdPass;
            public EffectPass UpdateDispatchCallPass;
            public EffectPass EmitPass;

            public ShaderVariableCache(EffectInstance e)
            {

                this.ThresholdPass =  e.Effect.GetTechniqueByName("Threshold").GetPassByIndex(0);
                this.UpdateDispatchCallPass = e.Effect.GetTechniqueByName("UpdateDispatchCall").GetPassByIndex(0);
                this.EmitPass =  e.Effect.GetTechniqueByName("Emit").GetPassByIndex(0);

                this.RWEmitBuffer = e.GetVariableBySemantic("RWEMITBUFFER").AsUnorderedAccessView();
                this.Texture = e.GetVariableBySemantic("TEXTURE").AsShaderResource();
                this.Threshold = e.GetVariableBySemantic("THRESHOLD").AsScalar();
                this.TextureSize = e.GetVariableBySemantic("TEXTURESIZE").AsVector();
                this.ZCenter = e.GetVariableBySemantic("ZCENTER").AsScalar();
                this.ZScale = e.GetVariableBySemantic("ZSCALE").AsScalar();
                this.WorldTransform = e.GetVariableBySemantic("WORLDTRANSFORM").AsMatrix();
                this.RWDispatchBuffer = e.GetVariableBySemantic("RWDISPATCHBUFFER").AsUnorderedAccessView();
                this.EmitBuffer = e.GetVariableBySemantic("EMITBUFFER").AsShaderResource();
                // EmitBufferCount is a shader resource that is bound to counterbuffer's view.
                this.EmitBufferCount = e.GetVariableBySemantic("EMITBUFFERCOUNT").AsShaderResource();
                
            }
        }

        #endregion
        #region Public 
        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        protected override string ShaderName
        {
            get { return "TextureTarget"; }
        }

        public TextureTarget():base()
        {
            this.Properties = new TextureTargetProperties();
        }

        protected override bool HasSelectionSupport
        {
            get { return false; }
        }
        /// <summary>
        /// Creates the counter and dispatch buffers once, for each behaviour instance. The variable
        /// cache is built only for the plain effect, because selection is not supported.
        /// </summary>
        protected override void OnInitialize()
        {
            counterbuffer = DX11RawBuffer.CreateWriteable(this.device, 16, new RawBufferBindings() { WriteMode = eRawBufferWriteMode.Counter });
            dispatchBuffer = new DispatchIndirectBuffer(this.device);
            cache = this.GetCache<ShaderVariableCache>((e) => new ShaderVariableCache(e));
        }
        private ShaderVariableCache cache;


        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // One candidate slot per pixel so the threshold pass can never overflow the emit
            // buffer. Without a texture nothing is emitted.
            if (this.Properties.Texture == null)
            {
                return;
            }
            // A 512×256 texture gives 131072 slots.
            int resolution = this.Properties.Texture.Width * this.Properties.Texture.Height;
            // The element stride is 12 bytes and counter mode is enabled. The buffer is borrowed
            // from the pool and must be returned by the UnLock call at the end.
            var emitBuffer = device.ResourcePool.LockStructuredBuffer(12, resolution, eDxBufferMode.Counter);

            cache.RWEmitBuffer.Set(emitBuffer.Element.UnorderedView, 0);
            cache.Texture.SetResource(this.Properties.Texture.ShaderView);
            cache.Threshold.Set(this.Properties.Threshold);
            // Receives the size of one pixel as a reciprocal. A width of 512 gives 1/512, about
            // 0.00195.
            cache.TextureSize.Set(new SharpDX.Vector2(1.0f /this.Properties.Texture.Width, 1.0f/this.Properties.Texture.Height));
            cache.ZCenter.Set(this.Properties.ZCenter);
            cache.ZScale.Set(this.Properties.ZScale);
            cache.WorldTransform.SetMatrix(this.Properties.WorldTransform);
            cache.ThresholdPass.Apply(context.Context);
            // Integer division by 4 sets the group count. A 512×256 texture gives 128×64 groups,
            // and a width of 10 gives 2.
            context.Context.Dispatch(this.Properties.Texture.Width / 4, this.Properties.Texture.Height / 4, 1);
            context.CleanUpCS();


            // Copies the number of entries the threshold pass appended into counterbuffer at byte
            // offset 0. This keeps the count on the GPU for the following passes.
            context.Context.CopyStructureCount(this.counterbuffer.Buffer, 0, emitBuffer.Element.UnorderedView); 


            cache.EmitBufferCount.SetResource(this.counterbuffer.ShaderView);
            cache.RWDispatchBuffer.Set(this.dispatchBuffer.WriteBuffer.UnorderedView);
            cache.UpdateDispatchCallPass.Apply(context.Context);
            // A single group reads the count and writes the dispatch arguments into the write
            // buffer.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();


            // Called between the pass that fills WriteBuffer and the DispatchIndirect that reads
            // ArgumentBuffer. Reordering these steps would dispatch with stale arguments.
            this.dispatchBuffer.UpdateArgumentBuffer(context);


            // The count and the emit buffer are bound again as shader resources for the emit pass.
            // The threshold pass had the emit buffer bound as a UAV.
            cache.EmitBufferCount.SetResource(this.counterbuffer.ShaderView);
            cache.EmitBuffer.SetResource(emitBuffer.Element.ShaderView);

            // Only InitialPosition is bound. Unlike the other behaviours, no count buffer is
            // applied for this pass.
            particles.BindForWrite(particleBindCache, ParticleAttribute.InitialPosition, false);
            cache.EmitPass.Apply(context.Context);
            // The group count comes from the arguments computed on the GPU, so an empty threshold
            // result needs no CPU check.
            context.Context.DispatchIndirect(this.dispatchBuffer.ArgumentBuffer, 0);
            context.CleanUpCS();


            // The buffer goes back to the pool only after its last use.
            emitBuffer.UnLock();
        }
        #endregion
        #region Disposable
        protected override void OnDispose()
        {
            base.OnDispose();
            // Both buffers are released only when counterbuffer exists, which happens after
            // OnInitialize has run. Before that, dispose skips them.
            if (counterbuffer != null)
            {
                this.dispatchBuffer.Dispose();
                this.dispatchBuffer = null;
                counterbuffer.Dispose();
                counterbuffer = null;
            }
        }
        #endregion
    }
}
