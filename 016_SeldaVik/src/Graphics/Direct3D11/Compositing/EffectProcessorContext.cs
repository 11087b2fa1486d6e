/*
 * Runs a list of effect commands over an input texture and returns the final texture. It
 * ping-pongs between two render targets: each effect-unit pass reads the current texture and
 * renders into the write holder, whose output becomes the next input, and then the two holders
 * swap. State shared by all passes lives in pixel constant slots 9 (output size) and 10 (dry/wet
 * and strength) and in texture slot 32 (the mask). Context commands can change dry/wet and
 * strength between passes. Units hook back in through ApplyCustomMask and AppendCustomCleanTask
 * during their own Apply.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Provides ability to process compositing with Direct3D11.
    /// </summary>
    public class EffectProcessorContext
        : IEffectProcessorContext, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer drywetcbuffer;
        private DynamicConstantBuffer textureSizeBuffer;

        private MipRenderer mipRenderer;
        /// <summary>
        /// The two holders trade roles after every pass, so a pass never renders into the texture
        /// it is sampling.
        /// </summary>
        private SinglePassEffectHolder singlePassEffectRead;
        private SinglePassEffectHolder singlePassEffectWrite;
        
        /// <summary>
        /// Set by ApplyCustomMask during a unit's Apply, and cleared once the global mask is
        /// rebound after that pass.
        /// </summary>
        private bool isCustomMaskApplied;
        private Action customCleanAction;

        /// <summary>
        /// Each push saves the previous value here so the matching pop restores it exactly. Popping
        /// an empty stack throws InvalidOperationException.
        /// </summary>
        private Stack<float> dryWetStack = new Stack<float>();
        private float dryWet = 1.0f;

        private Stack<float> strengthStack = new Stack<float>();
        private float strength = 1.0f;

        public Texture2dReadView MaskTexture { get; set; }
        public float DryWet { get { return this.dryWet; } }
        public float Strength { get { return this.strength; } }

        /// <summary>
        /// Initialize a new instance of <see cref="EffectProcessorContext"/>.
        /// </summary>
        public EffectProcessorContext(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.mipRenderer = new MipRenderer(this.graphicsDevice);
            this.singlePassEffectRead = new SinglePassEffectHolder(this.graphicsDevice);
            this.singlePassEffectWrite = new SinglePassEffectHolder(this.graphicsDevice);

            this.drywetcbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            this.textureSizeBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
        }

        private void Rewrite()
        {
            // Packs both current values into one upload, with dryWet first and strength second.
            this.graphicsDevice.GraphicsContext.WriteConstantBuffer<Vector2>(this.drywetcbuffer, new Vector2(this.dryWet, this.strength));
        }

        /// <summary>
        /// Combines dryWet with the current value according to mode. With a current value of 0.8,
        /// Multiply 0.5 gives 0.4, Add 0.5 gives 1.3 and Replace 0.5 gives 0.5. No clamping is
        /// done. An unlisted mode leaves the value unchanged but still pushes, so the later pop
        /// stays balanced.
        /// </summary>
        public void PushDryWet(float dryWet, OpacityOperationMode mode)
        {
            this.dryWetStack.Push(this.dryWet);
            switch (mode)
            {
                case OpacityOperationMode.Add:
                    this.dryWet += dryWet;
                    break;
                case OpacityOperationMode.Multiply:
                    this.dryWet *= dryWet;
                    break;
                case OpacityOperationMode.Replace:
                    this.dryWet = dryWet;
                    break;
            }
            this.Rewrite();
        }

        public void PopDryWet()
        {
            this.dryWet = this.dryWetStack.Pop();
            this.Rewrite();
        }

        public void PushStrength(float strength, OpacityOperationMode mode)
        {
            this.strengthStack.Push(this.strength);
            switch (mode)
            {
                case OpacityOperationMode.Add:
                    this.strength += strength;
                    break;
                case OpacityOperationMode.Multiply:
                    this.strength *= strength;
                    break;
                case OpacityOperationMode.Replace:
                    this.strength = strength;
                    break;
            }
            this.Rewrite();
        }

        public void PopStrength()
        {
            this.strength = this.strengthStack.Pop();
            this.Rewrite();
        }

        /// <summary>
        /// Apply compositing on <paramref name="input"/>.
        /// <paramref name="dryWet"/> separates the original content with modified content (dry is composing content, and wet is composited content).
        /// </summary>
        public Texture2dReadView Apply(Texture2dReadView input, Size2 outputSize, IReadOnlyList<EffectCommand> commands,
            float dryWet, float strength)
        {
            // Clearing first discards anything left from an earlier call. After this push, the
            // stack holds one entry: the previous value.
            this.dryWetStack.Clear();
            this.PushDryWet(dryWet, OpacityOperationMode.Replace);

            this.strengthStack.Clear();
            this.PushStrength(strength, OpacityOperationMode.Replace);

            this.graphicsDevice.GraphicsContext.ResourceBindings.AttachConstantBuffer(this.drywetcbuffer, 10, ResourceBindingStageFlags.Pixel);
            this.graphicsDevice.GraphicsContext.ResourceBindings.AttachConstantBuffer(this.textureSizeBuffer, 9, ResourceBindingStageFlags.Pixel);

            // For example, 1920x1080 gives (1920, 1080, about 0.00052, about 0.00093). A zero size
            // divides to infinity rather than throwing.
            Vector4 sizeNumbers = new Vector4(outputSize.Width, outputSize.Height, 1.0f / outputSize.Width, 1.0f / outputSize.Height);
            this.graphicsDevice.GraphicsContext.WriteConstantBuffer(this.textureSizeBuffer, ref sizeNumbers);

            if (this.MaskTexture != null)
            {
                // The global mask and its sampler on slot 1 are bound once here. Units with a
                // local mask override slot 32 only for their own pass.
                this.graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(this.MaskTexture, 32, ResourceBindingStageFlags.Pixel);
                this.graphicsDevice.GraphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                    1, 
                    ResourceBindingStageFlags.Pixel);
            }

            Texture2dReadView cur = input;
            for (int index = 0; index < commands.Count; index++)
            {
                var command = commands[index];

                if (command.CommandType == EffectCommandType.EffectUnit)
                {
                    IEffectUnit effectUnint = command.EffectUnit;
                    // The mip renderer's output replaces cur, so the unit sees the mip chain
                    // through its input argument.
                    if (effectUnint.Descriptor.RequiresMipChain)
                        cur = this.mipRenderer.Apply(cur, outputSize);

                    if (effectUnint.Descriptor.ClearColor.HasValue)
                        this.singlePassEffectWrite.Clear(graphicsDevice.GraphicsContext, effectUnint.Descriptor.ClearColor.Value);

                    // The unit sets its pipeline state and constants first. The target size and
                    // input texture are bound after it returns, which overrides any slot-0 texture
                    // the unit bound.
                    effectUnint.Apply(this, cur);
                    this.singlePassEffectWrite.SetProperties(outputSize);

                    this.graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(cur, 0, ResourceBindingStageFlags.Pixel);

                    this.singlePassEffectWrite.Apply(this.graphicsDevice.GraphicsContext);
                    cur = this.singlePassEffectWrite.ReadView;
                    // Puts the global mask back on slot 32 after a unit swapped in its local mask,
                    // so the next pass sees the global mask again.
                    if (this.isCustomMaskApplied)
                    {
                        this.graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(this.MaskTexture, 32, ResourceBindingStageFlags.Pixel);
                        this.isCustomMaskApplied = false;
                    }
                    // Runs after the draw so the unit's extra bindings are released. Nulling it
                    // keeps it from running again after a later pass.
                    if (this.customCleanAction != null)
                    {
                        this.customCleanAction();
                        this.customCleanAction = null;
                    }
                    // After the swap, the holder just written becomes the read holder and the next
                    // pass writes into the other one.
                    SharpDX.Utilities.Swap<SinglePassEffectHolder>(ref this.singlePassEffectRead, ref this.singlePassEffectWrite);
                }
                // Context commands render nothing and do not swap holders. They receive this
                // context and can change its state, such as the dry/wet and strength stacks.
                if (command.CommandType == EffectCommandType.ContextCommand)
                    command.ContextAction(this);
            }

            if (this.MaskTexture != null)
                this.graphicsDevice.GraphicsContext.ResourceBindings.DetachResourceReadView(32, ResourceBindingStageFlags.Pixel);

            // With no commands this is the input itself. Otherwise it is a holder's read view,
            // which a later Apply call can render over.
            return cur;
        }

        public void AppendCustomCleanTask(Action customCleanTaskAction)
        {
            this.customCleanAction = customCleanTaskAction;
        }

        /// <summary>
        /// Binds the mask to global mask slot 32 for the current pass only; Apply rebinds
        /// MaskTexture afterwards.
        /// </summary>
        public void ApplyCustomMask(Texture2dReadView maskTexture)
        {
            this.graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(maskTexture, 32, ResourceBindingStageFlags.Pixel);
            this.isCustomMaskApplied = true;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.textureSizeBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.drywetcbuffer);

            SeldaVik.Core.Utilities.SafeDispose(ref this.singlePassEffectRead);
            SeldaVik.Core.Utilities.SafeDispose(ref this.singlePassEffectWrite);
        }
    }
}
