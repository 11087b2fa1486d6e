/*
 * Applies a full-screen fog pass that reads the scene colour, the scene depth and an optional
 * density map, and writes the result into the output frame buffer. Fog parameters live in
 * EffectProperties: OtherSettings is uploaded as-is to a constant buffer each frame, and the
 * boolean toggles plus the presence of a density map pick which shader variant runs. The constant
 * buffer and shader collection are created in the constructor and released in Dispose.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// classic fog
    /// </summary>
    public class FogBasicUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// effect properties
        /// </summary>
        public class Properties
        {
            /// <summary>
            /// plane fog toggler
            /// </summary>
            public bool EnablePlane;

            /// <summary>
            /// sun fog toggler
            /// </summary>
            public bool EnabledSun;

            /// <summary>
            /// other settings
            /// </summary>
            public Settings OtherSettings;

            /// <summary>
            /// gets or sets texture that contains density map for the fog
            /// </summary>
            public Texture2dReadView DensityMapTexture;

            /// <summary>
            /// gets or sets sampler to sample density map from density map texture
            /// </summary>
            public SharpDX.Direct3D11.SamplerState DensityMapSampler;
        }

        /// <summary>
        /// settings for the fog post-process
        /// </summary>
        public struct Settings
        {
            /// <summary>
            /// Settings is copied into the constant buffer as raw bytes, so field order and types
            /// must stay in step with the shader's buffer layout.
            /// </summary>
            public Color4 FogColor;
            public Vector4 FogPlane;
            public Color4 SunColor;
            /// <summary>
            /// Under HLSL packing, a float3 followed by a single float shares one 16-byte register,
            /// which keeps sunStrength packed next to sunDirection.
            /// </summary>
            public Vector3 sunDirection;
            public float sunStrength;
            public float FogStart;
            public float FogDensity;
            public float FogPlaneToDistanceFactor;
            public float FogPlaneRange;
            public float sunPower;
        }

        /// <summary>
        /// hander to graphics device
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// holds constant buffer
        /// </summary>
        DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Holds shaders
        /// </summary>
        FogShaders shaders;

        /// <summary>
        /// Signature of effect
        /// </summary>
        private ScenePostProcessorUnitDescriptor descriptor;

        /// <summary>
        /// Signature of effect
        /// </summary>
        public ScenePostProcessorUnitDescriptor Descriptor { get { return (descriptor); } }

        /// <summary>
        /// Read on every Apply, so changes take effect on the next call.
        /// </summary>
        public Properties EffectProperties { get; private set; }

        public string Name => "Fog Basic";

        public FogBasicUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // Sized for Settings, the struct Apply uploads from EffectProperties.OtherSettings.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FogShaders>(
                () => new FogShaders(this.graphicsDevice));

            descriptor = new ScenePostProcessorUnitDescriptor();
            descriptor.Kind = ScenePostProcessorKind.Fog;

            EffectProperties = new Properties();
        }

        public unsafe void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;

            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // Uploads the current value of OtherSettings on every call, before any draw uses it.
            graphicsContext.WriteConstantBuffer<Settings>(constantBuffer, ref EffectProperties.OtherSettings);

            // The density-map sampler is bound exactly as set in EffectProperties, to pixel
            // sampler slot 0.
            graphicsContext.ResourceBindings.AttachSampler(EffectProperties.DensityMapSampler, 0, ResourceBindingStageFlags.Pixel);
            
            graphicsContext.PushFrameBuffer(outputFrameBuffer);

            // Pixel read slots: 0 scene colour, 1 depth, 2 density map.
            graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 1, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(EffectProperties.DensityMapTexture, 2, ResourceBindingStageFlags.Pixel);

            // The variant is chosen from three flags in this order: sun, plane, and whether a
            // density map texture is set.
            graphicsContext.SetPipelineState(shaders.GetPipelineState(
                EffectProperties.EnabledSun,
                EffectProperties.EnablePlane,
                EffectProperties.DensityMapTexture != null
                ));


            // Full-screen draw from three vertices with a null layout and no vertex buffer.
            graphicsContext.DrawPoints(3, 0);

            graphicsContext.PopFrameBuffer();

            // Unbinds pixel read views starting at slot 0, so the input and depth are no longer
            // bound as shader inputs once this pass is done.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
        
    }
}
