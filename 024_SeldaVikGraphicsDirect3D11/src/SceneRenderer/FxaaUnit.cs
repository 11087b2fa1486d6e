using System;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// performs FXAA post process.
    /// </summary>
    public class FxaaUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// effect properties
        /// </summary>
        public class Properties
        {
            /// <summary>
            /// gets or sets whether we must preserve alpha
            /// </summary>
            public bool PreserveAlpha = true;

            /// <summary>
            /// gets or sets quality
            /// </summary>
            public FxaaShaders.FxaaQuality Quality = FxaaShaders.FxaaQuality.Highest;
        }

        /// <summary>
        /// constant buffer settings
        /// </summary>
        public struct Settings
        {
            // inverse framebuffer size
            public Vector2 invSize;

            // 0 - do not preserve alpha
            // 1 - preserve alpha from original image
            public int PreserveAlpha;
        }

        #region Fields

        // handler to graphics device
        Direct3D11GraphicsDevice graphicsDevice;

        // constant buffer that holds fxaa settings
        DynamicConstantBuffer constantBuffer;

        // shader collection
        FxaaShaders shaders;

        #endregion


        /// <summary>
        /// Signature of effect
        /// </summary>
        private ScenePostProcessorUnitDescriptor descriptor;

        /// <summary>
        /// Signature of effect
        /// </summary>
        public ScenePostProcessorUnitDescriptor Descriptor { get { return (descriptor); } }

        /// <summary>
        /// Read on every Apply, so changes apply from the next frame.
        /// </summary>
        public Properties EffectProperties { get; private set; }

        public string Name => "Fxaa";

        public FxaaUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FxaaShaders>(
                () => new FxaaShaders(this.graphicsDevice));

            descriptor = new ScenePostProcessorUnitDescriptor();

            descriptor.Kind = ScenePostProcessorKind.Antialias;

            EffectProperties = new Properties();
        }

        /// <summary>
        /// Single full-screen FXAA pass from the input into the output frame buffer.
        /// </summary>
        public unsafe void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;

            // attach empty layout
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            var data = new Settings();
            // Reciprocal of the input size, so one texel is one step in UV. For example, 1920x1080
            // gives about (0.000521, 0.000926). A zero-sized input would give infinity.
            data.invSize = new Vector2(1.0f / input.Size.Width, 1.0f / input.Size.Height);
            // Passed as an int because the shader constant is 0 or 1, not a bool.
            data.PreserveAlpha = (EffectProperties.PreserveAlpha ? 1 : 0);

            // Write to the buffer.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);

            // Linear filtering lets the shader sample between texels.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                0, ResourceBindingStageFlags.Pixel);

            graphicsContext.PushFrameBuffer(outputFrameBuffer);

            // attach original image as texture 2d to pipeline
            graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);

            // The shader variant depends on the quality level, so changing Quality takes effect on
            // the next Apply.
            graphicsContext.SetPipelineState(shaders.GetPipelineState(EffectProperties.Quality));
            graphicsContext.DrawPoints(3, 0);

            // clear view
            graphicsContext.PopFrameBuffer();

            // clear texture
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }
}
