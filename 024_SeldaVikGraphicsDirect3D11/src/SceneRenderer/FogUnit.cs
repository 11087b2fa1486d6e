using System;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// unit for classic and volumetric fog
    /// </summary>
    public class FogUnit : IScenePostProcessorUnit, IDisposable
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
            /// gets or sets toggler for classic range-based fog
            /// </summary>
            public bool EnableRangeFog;

            /// <summary>
            /// gets or sets toggler for volumetric fog
            /// </summary>
            public bool EnabledVolumeFog;

            /// <summary>
            /// gets or sets range fog setings
            /// </summary>
            public SceneFogSettings RangeFogSettings;

            /// <summary>
            /// gets or sets volumetric fog settings
            /// </summary>
            public SceneFogSettings VolumetricFogSettings;
            
            /// <summary>
            /// transformation to volume
            /// </summary>
            public Matrix VolumetricFogTransform;

            /// <summary>
            /// gets or sets volumetric density factor
            /// </summary>
            public float VolumeDensityFactor;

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
        /// hander to graphics device
        /// </summary>
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// holds constant buffer
        /// </summary>
        DynamicConstantBuffer rangeConstantBuffer;
        /// <summary>
        /// Separate buffer for volumetric settings, kept apart from the range settings.
        /// </summary>
        DynamicConstantBuffer volumetricConstantBuffer;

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
        /// Shares ScenePostProcessorKind.Fog with FogBasicUnit.
        /// </summary>
        public string Name => "Fog";

        public Properties EffectProperties { get; private set; }

        /// <summary>
        /// Creates both constant buffers and the shared shaders, even though Apply binds none of
        /// them.
        /// </summary>
        public FogUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            rangeConstantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<RangeSettings>();
            volumetricConstantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<VolumetricSettings>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FogShaders>(
                () => new FogShaders(this.graphicsDevice));

            descriptor = new ScenePostProcessorUnitDescriptor();
            descriptor.Kind = ScenePostProcessorKind.Fog;

            EffectProperties = new Properties();
        }


        /// <summary>
        /// range settings for the fog post-process
        /// </summary>
        public struct RangeSettings
        {
            /// <summary>
            /// Same field order as FogBasicUnit.Settings; it must match the shader's constant
            /// layout.
            /// </summary>
            public Color4 FogColor;
            public Vector4 FogPlane;
            public Color4 SunColor;
            public Vector3 sunDirection;
            public float sunStrength;
            public float FogStart;
            public float FogDensity;
            public float FogPlaneToDistanceFactor;
            public float FogPlaneRange;
            public float sunPower;
        }


        /// <summary>
        /// volumetric settings for the fog post-process
        /// </summary>
        public struct VolumetricSettings
        {
            /// <summary>
            /// The matrix comes first so that it starts on a 16-byte register boundary.
            /// </summary>
            public Matrix FogVolumeTransform;
            public Color4 FogColor;
            public Color4 SunColor;
            /// <summary>
            /// Vector3 followed by sunStrength fills one 16-byte register.
            /// </summary>
            public Vector3 sunDirection;

            public float sunStrength;
            public float FogStart;
            public float FogDensity;
            public float FogVolumeDensityFactor;
            public float sunPower;
        }

        /// <summary>
        /// Issues no GPU work, so the output frame buffer is left as it is.
        /// </summary>
        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
        }

        /// <summary>
        /// Releases both constant buffers and returns the shaders to the factory.
        /// </summary>
        public void Dispose()
        {
            rangeConstantBuffer.Dispose();

            volumetricConstantBuffer.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
