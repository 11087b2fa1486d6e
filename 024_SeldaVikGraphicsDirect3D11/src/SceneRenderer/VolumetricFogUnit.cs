/*
 * Applies volumetric fog as a post-process step in one full-screen draw. The shader reads the
 * input image, the scene depth and a 3D density map, along with a constant buffer taken directly
 * from EffectProperties.Settings. StepCount chooses among fog pipeline variants. When no sampler
 * is supplied for the density map, a linear-clamp sampler is used.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class VolumetricFogUnit : IScenePostProcessorUnit, IDisposable {
        public class Properties
        {
            /// <summary>
            /// The caller fills these before Apply; Settings is uploaded unchanged, so its layout
            /// is what the shader reads.
            /// </summary>
            public FogShaders.StepCount StepCount;
            public Settings Settings;
            public Texture3dReadView DensityMapTexture;
            public SamplerState DensityMapSampler;
        }

        /// <summary>
        /// The layout is 112 bytes: the 64-byte matrix, then three Vector3 fields, each followed by
        /// a float that completes its 16-byte register.
        /// </summary>
        public struct Settings
        {
            public Matrix VolumeDensityTransform;
            public Vector3 FogColor;
            public float FogStart;
            public Vector3 SunColor;
            public float fogDensity;
            public Vector3 sunDirection;
            public float volumeFactor;
        }

        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer cbuffer;
        FogShaders shaders;

        ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public string Name
        {
            get { return "Fog"; }
        }

        public Properties EffectProperties { get; private set; }

        public VolumetricFogUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            

            this.cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FogShaders>(() =>
                new FogShaders(this.graphicsDevice));

            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.Fog;
            this.EffectProperties = new Properties();
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            // Unlike the other units, this one draws on the context supplied by processorContext.
            var context = processorContext.GraphicsContext;

            context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);

            context.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Pixel);
            // Settings is a field of a class, so it is passed by ref directly with no local copy.
            context.WriteConstantBuffer(cbuffer, ref EffectProperties.Settings);

            // A caller-supplied sampler lets the density map use wrap or another addressing mode;
            // without one, linear clamping is used.
            if (this.EffectProperties.DensityMapSampler != null)
            {
                context.ResourceBindings.AttachSampler(this.EffectProperties.DensityMapSampler, 0, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
            }

            context.PushFrameBuffer(outputFrameBuffer);

            // The slots are fixed: 0 is the scene colour, 1 is depth and 2 is the 3D density map;
            // the sampler at slot 0 serves the draw.
            context.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 1, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.AttachTextureReadView(this.EffectProperties.DensityMapTexture, 2, ResourceBindingStageFlags.Pixel);

            // Each StepCount value maps to its own pipeline state.
            context.SetPipelineState(shaders.GetPipelineState_Volumetric(this.EffectProperties.StepCount));
            context.DrawPoints(3, 0);

            context.PopFrameBuffer();

            // Releases the three texture slots bound above; the sampler and constant buffer stay
            // attached.
            context.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            this.cbuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
