/*
 * Tonemaps an HDR image to 8-bit output in two full-screen passes. The first pass writes a
 * per-pixel luminance map, an R16_Float target the size of the input, and hands it to the
 * processor context as the shared HDR luminance map for later units. The second pass copies the
 * filmic curve parameters from EffectProperties into a constant buffer and draws the tonemapped
 * image into the output frame buffer. The input stays bound at slot 0 for both passes.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class TonemapUnit : IScenePostProcessorUnit, IDisposable {
        /// <summary>
        /// Mutable defaults that the caller may change between frames; Apply copies them into
        /// Settings on every call.
        /// </summary>
        public class Properties
        {
            // Filmic operator parameters
            public float shoulderStrength = 0.23f;
            public float linearStrength = 0.33f;
            public float linearAngle = 0.1f;
            public float toeStrength = 0.2f;
            public float toeNumerator = 0.01f;
            public float toeDenominator = 0.30f;
            public float linearWhitePointValue = 2f;
            public float exposureBias = 2f;
            public float InverseGamma = 0.45f;

            // Filmic parameters
            public float Keying = 0.25f;
            public float Average = 0.5f;


        }

        /// <summary>
        /// Eleven consecutive floats, 44 bytes; this field order, not the order in Properties,
        /// defines the constant-buffer layout the shader reads.
        /// </summary>
        public struct Settings
        {
            public float shoulderStrength;
            public float linearStrength;
            public float linearAngle;
            public float toeStrength;
            public float toeNumerator;
            public float toeDenominator;
            public float linearWhitePointValue;
            public float exposureBias;
            public float InverseGamma;
            public float Keying;
            public float Average;
        }

        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        TonemapShaders shaders;

        ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public Properties EffectProperties { get; private set; }

        public string Name
        {
            get { return "Tonemap"; }
        }

        public TonemapUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            

            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TonemapShaders>(() =>
                new TonemapShaders(this.graphicsDevice));

            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.Tonemap;
            // The output is always 8-bit normalized RGBA whatever the input precision.
            this.descriptor.CustomOutputFormat = Format.R8G8B8A8_UNorm;
            this.EffectProperties = new Properties();
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var context = graphicsDevice.GraphicsContext;

            context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);

            context.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);

            {
                // Create Lock Texture For Luminance_map
                var LuminanceRT = graphicsDevice.ResourceCache.LockRenderTarget(
                    new RenderTargetDesc
                    {
                        Format = Format.R16_Float,
                        MipChain = false,
                        Size = input.Size
                    });

                // Pixel Luminancing Texture
                context.PushFrameBuffer(FrameBufferView.FromRenderViews(LuminanceRT.Resource.RenderView));
                // This pass reads the input bound at slot 0 and writes one 16-bit float luminance
                // value per pixel.
                context.SetPipelineState(shaders.GetPipelineState_Luminance_Map());
                context.DrawPoints(3, 0);
                // Popping here restores the previous frame buffer before the luminance map is
                // registered.
                context.PopFrameBuffer();

                // Register RenderTarget for post_Effect
                processorContext.RegisterSharedResource(ScenePostProcessorSharedResourceKind.HdrLuminanceMap, LuminanceRT);
            }

            // Fields are copied by name, so reordering either type does not mix up values; only
            // the Settings order matters to the shader.
            Settings settings = new Settings()
            {
                Average = EffectProperties.Average,
                InverseGamma = EffectProperties.InverseGamma,
                Keying = EffectProperties.Keying,
                linearAngle = EffectProperties.linearAngle,
                linearStrength = EffectProperties.linearStrength,
                linearWhitePointValue = EffectProperties.linearWhitePointValue,
                shoulderStrength = EffectProperties.shoulderStrength,
                toeDenominator = EffectProperties.toeDenominator,
                toeNumerator = EffectProperties.toeNumerator,
                toeStrength = EffectProperties.toeStrength,
                exposureBias = EffectProperties.exposureBias,
            };

            context.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
            // The buffer is written after the luminance pass, so only the final draw uses these
            // settings.
            context.WriteConstantBuffer(constantBuffer, ref settings);

            context.PushFrameBuffer(outputFrameBuffer);
            // The final draw reads the same input at slot 0 with the filmic parameters from
            // constant buffer 0.
            context.SetPipelineState(shaders.GetPipelineState());
            context.DrawPoints(3, 0);
            context.PopFrameBuffer();

            // The luminance target is not released here; it was handed to the processor context
            // above.
            context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
