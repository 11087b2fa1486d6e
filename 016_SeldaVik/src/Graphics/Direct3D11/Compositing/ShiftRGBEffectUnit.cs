/*
 * Sets up GPU state for a channel-shift pass inside an effect processor. Apply picks a control
 * texture and control mode, chooses a plain or masked pipeline, fills a packed constant buffer
 * with per-channel directions and strength, and binds that buffer together with a sampler. It does
 * no drawing itself. When a control texture is bound, it registers a clean-up task with the
 * processor context that unbinds it. EffectProperties is read fresh on each Apply.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class ShiftRGBEffectUnit : IEffectUnit
    {
        #region Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private ShiftRGBShaders shaders;
        private DynamicConstantBuffer constantBuffer;
        private EffectUnitDescriptor descriptor;
        /// <summary>
        /// A staging copy, filled from EffectProperties on each Apply and written by ref into
        /// constantBuffer.
        /// </summary>
        private cbuffer constantBufferStruct = new cbuffer();

        #endregion

        #region Properties

        public EffectUnitDescriptor Descriptor => this.descriptor;
        public Properties EffectProperties { get; private set; }

        #endregion

        /// <summary>
        /// Initialize the effect unit.
        /// </summary>
        public ShiftRGBEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

            // Get shaders.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ShiftRGBShaders>(() =>
            {
                return new ShiftRGBShaders(this.graphicsDevice);
            });

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext graphicsContext = this.graphicsDevice.GraphicsContext;
            ShiftRGBControlMode controlMode = this.EffectProperties.ControlMode;
            Texture2dReadView controlTexture = this.EffectProperties.ControlTexture;
            if (this.EffectProperties.MaskAsControl)
            {
                // With MaskAsControl set, the control texture comes from the mask instead of
                // ControlTexture. In Global mode it is the processor's mask; otherwise it is the
                // local mask.
                controlTexture = this.EffectProperties.MaskProperties.MaskMode == EffectUnitMaskProperties.MaskSelectionMode.Global ? processorContext.MaskTexture : this.EffectProperties.MaskProperties.LocalMask;
            }

            if (controlMode != ShiftRGBControlMode.Disabled && controlTexture == null)
            {
                // For example, MaskAsControl in Global mode with no processor mask yields null
                // here, so the mode becomes Disabled. The plain-sampling shader is then chosen and
                // slot 1 stays unbound.
                controlMode = ShiftRGBControlMode.Disabled;
            }

            // Attach control texture.
            if (controlMode != ShiftRGBControlMode.Disabled)
            {
                // Slot 1 is reserved for the control texture; slot 0 is left for the unit's input.
                this.graphicsDevice.GraphicsContext.ResourceBindings.AttachTextureReadView(controlTexture, 1, ResourceBindingStageFlags.Pixel);
            }

            // Apply masking.
            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                // The local mask takes priority and goes through the context first. The global
                // mask is used only when the processor has one and UseMask is set.
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                // The masked and plain pipelines are both chosen per control mode, so the mode
                // decided above affects either branch.
                PipelineState ps_mask = this.shaders.GetPipelineStateMask(controlMode);
                graphicsContext.SetPipelineState(ps_mask);
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                PipelineState ps_mask = this.shaders.GetPipelineStateMask(controlMode);
                graphicsContext.SetPipelineState(ps_mask);
            }
            else
            {
                PipelineState ps = this.shaders.GetPipelineState(controlMode);
                graphicsContext.SetPipelineState(ps);
            }

            // Copied field by field because the GPU layout adds padding that Properties does not
            // have.
            this.constantBufferStruct.RedDirection = this.EffectProperties.RedDirection;
            this.constantBufferStruct.GreenDirection = this.EffectProperties.GreenDirection;
            this.constantBufferStruct.BlueDirection = this.EffectProperties.BlueDirection;
            this.constantBufferStruct.Strength = this.EffectProperties.Strength;

            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearBlackBorder), 0, ResourceBindingStageFlags.Pixel);

            // Update single usage constant buffer.
            graphicsContext.WriteConstantBuffer(this.constantBuffer, ref this.constantBufferStruct);
            // The buffer written just above goes to register 0, alongside sampler 0 bound before
            // it.
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // Registered only when slot 1 was bound above, so the clean-up always matches an
            // attach.
            if (controlMode != ShiftRGBControlMode.Disabled)
            {
                // Good practice.
                processorContext.AppendCustomCleanTask(Cleanup);
            }
        }

        private void Cleanup()
        {
            //Unbind control Texture.
            this.graphicsDevice.GraphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            this.constantBuffer.Dispose();

            // This is it. Free!
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        /// <summary>
        /// The three Vector2 fields fill bytes 0 to 23. Strength is a Vector3 of 12 bytes, and at
        /// offset 24 it would cross the 16-byte register boundary at 32. Padding therefore covers
        /// bytes 24 to 31, and Strength occupies bytes 32 to 43, for 44 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private struct cbuffer
        {
            [FieldOffset(0)]
            public Vector2 RedDirection;

            [FieldOffset(8)]
            public Vector2 GreenDirection;

            [FieldOffset(16)]
            public Vector2 BlueDirection;

            [FieldOffset(24)]
            public Vector2 Padding;

            [FieldOffset(32)]
            public Vector3 Strength;
        }

        public class Properties
        {
            public Vector2 RedDirection;
            public Vector2 GreenDirection;
            public Vector2 BlueDirection;
            public Vector3 Strength;
            /// <summary>
            /// Defaults leave control disabled, and the directions and strength start at zero.
            /// </summary>
            public ShiftRGBControlMode ControlMode = ShiftRGBControlMode.Disabled;
            public Texture2dReadView ControlTexture;
            public bool MaskAsControl = false;
            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }
    }
}
