/*
 * Prepares a Sobel edge pass inside an effect processor. It writes the squared threshold into a
 * one-float constant buffer and decides whether a mask is in use. It then picks one of three
 * shader families by source mode (luminance, alpha or control texture), each in a masked or plain
 * variant. A control-texture mode without a texture falls back to luminance. The unit sets state
 * but does no drawing. When it binds a control texture, it registers a clean-up task on the
 * processor context that unbinds it.
 */
using SharpDX;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class SobelEffectUnit : IEffectUnit
    {
        #region Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private SobelShaders shaders;
        private EffectUnitDescriptor descriptor;
        private DynamicConstantBuffer constantBuffer;

        #endregion

        #region Properties

        public EffectUnitDescriptor Descriptor => this.descriptor;
        public Properties EffectProperties { get; private set; }

        #endregion

        /// <summary>
        /// Initialize the effect unit.
        /// </summary>
        public SobelEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // Get shaders.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SobelShaders>(() =>
            {
                return new SobelShaders(this.graphicsDevice);
            });

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
            // Sized for one float, the squared threshold.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext graphicsContext = this.graphicsDevice.GraphicsContext;

            // Update single usage constant buffer.
            graphicsContext.WriteConstantBuffer(this.constantBuffer, this.EffectProperties.Threshold * this.EffectProperties.Threshold);
            // The value written just above is Threshold squared, computed on the CPU. For example,
            // the default of 0.25 writes 0.0625.
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            bool useMask = false;

            // Apply masking.
            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                // The local mask takes priority; the global mask counts only when the processor
                // has one and UseMask is set.
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                useMask = true;
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                useMask = true;
            }

            Mode drawingMode = this.EffectProperties.ApplyMode;

            if (drawingMode == Mode.ControlTexture && this.EffectProperties.ControlTexture == null)
            {
                // Without a texture, control-texture mode would sample an unbound slot, so it
                // falls back to luminance.
                drawingMode = Mode.Luminance;
            }

            if (drawingMode == Mode.ControlTexture)
            {
                // Bind controltexture.
                PipelineState ps = this.shaders.GetPipelineStateControlTexture(useMask);
                // The masked or plain variant of the chosen family comes from useMask, decided
                // above.
                graphicsContext.SetPipelineState(ps);
                // Slot 1 holds the control texture; Detach clears the same slot.
                graphicsContext.ResourceBindings.AttachTextureReadView(this.EffectProperties.ControlTexture, 1, ResourceBindingStageFlags.Pixel);

                // Detach control texture afterwards.
                processorContext.AppendCustomCleanTask(Detach);
            }
            else if (drawingMode == Mode.Luminance)
            {
                PipelineState ps = this.shaders.GetPipelineStateLuminance(useMask);
                graphicsContext.SetPipelineState(ps);
            }
            else
            {
                PipelineState ps = this.shaders.GetPipelineStateAlpha(useMask);
                graphicsContext.SetPipelineState(ps);
            }
        }

        // Must be careful! DXGI_ERROR_DEVICE_HUNG getting thrown by driver (Nvidias: 368.81-desktop-win10-64bit) without this Detach Call for some fucking reason.
        private void Detach()
        {
            // Registered only in control-texture mode, the only case that binds slot 1.
            this.graphicsDevice.GraphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            this.constantBuffer.Dispose();

            // This is it. Free!
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        public enum Mode
        { 
            Luminance,
            Alpha,
            ControlTexture
        }

        public class Properties
        {
            public Texture2dReadView ControlTexture;
            /// <summary>
            /// Default mode is luminance with a threshold of 0.25.
            /// </summary>
            public Mode ApplyMode = Mode.Luminance;
            public float Threshold = 0.25f;
            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }
    }
}
