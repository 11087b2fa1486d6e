/*
 * Prepares a vignette pass inside an effect processor. Apply packs radius, softness, inverted
 * intensity and aspect ratio into one Vector4 constant buffer at register 0. It selects the masked
 * pipeline when a local mask is in use, or when the processor has a mask and UseMask is set.
 * Otherwise it selects the plain pipeline. It does no drawing itself.
 */
using SharpDX;
using System;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class VignetteEffectUnit : IEffectUnit
    {
        #region Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private VignetteShaders shaders;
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
        public VignetteEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // Get shaders.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<VignetteShaders>(() =>
            {
                return new VignetteShaders(this.graphicsDevice);
            });

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext graphicsContext = this.graphicsDevice.GraphicsContext;

            // Stays 1 when UseAspect is off.
            float aspect = 1.0f;

            if (this.EffectProperties.UseAspect)
            {
                // Casting to float avoids integer division. For example, 1920×1080 gives 1.777…
                // rather than 1.
                aspect = (float)input.Size.Width / (float)input.Size.Height;
            }

            // Update single usage constant buffer.
            graphicsContext.WriteConstantBuffer(this.constantBuffer, new Vector4(this.EffectProperties.Radius, this.EffectProperties.Softness, 1.0f - this.EffectProperties.Intensity, aspect));
            // The buffer written just above holds x radius, y softness, z 1 − Intensity and w
            // aspect. The default properties give (0.75, 0.45, 0.5, aspect).
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // Apply masking.
            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                // The local mask takes priority and is applied through the context before the
                // masked pipeline is set.
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                PipelineState ps = this.shaders.GetPipelineStateMask();
                graphicsContext.SetPipelineState(ps);
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                PipelineState ps = this.shaders.GetPipelineStateMask();
                graphicsContext.SetPipelineState(ps);
            }
            else
            {
                PipelineState ps = this.shaders.GetPipelineState();
                graphicsContext.SetPipelineState(ps);
            }
        }

        public void Dispose()
        {
            // Frees the constant buffer and then returns the shader collection to the factory.
            this.constantBuffer.Dispose();

            // This is it. Free!
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        public class Properties
        {
            /// <summary>
            /// Defaults: radius 0.75, softness 0.45, intensity 0.5, aspect correction on.
            /// </summary>
            public float Radius = 0.75f;
            public float Softness = 0.45f;
            public float Intensity = 0.5f;
            public bool UseAspect = true;
            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }
    }
}
