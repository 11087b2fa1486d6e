using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;

using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Color by a 3D volume.
    /// </summary>
    public class ColorDensity : IParticleBehaviour, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private ColorDensityShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Density 3D texture.
        /// </summary>
        public Texture3dReadView DensityTexture;

        /// <summary>
        /// Density texture sampler.
        /// </summary>
        public SamplerState Sampler;

        /// <summary>
        /// Density factor.
        /// </summary>
        public float DensityFactor
        {
            // Write-only. The value is stored in the buffer copy and uploaded when Apply runs with
            // a texture.
            set => this.bufferData.DensityFactor = value;
        }

        /// <summary>
        /// World transform to texture coordinates space.
        /// </summary>
        public Matrix VolumeTransform
        {
            // Stored transposed to match the shader's matrix layout. Setting it does not upload
            // anything by itself.
            set => this.bufferData.VolumeTransform = Matrix.Transpose(value);
        }

        /// <summary>
        /// Gets the behaviour kind.
        /// </summary>
        /// <value>The kind.</value>
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PostIntegrate;

        /// <summary>
        /// Gets or sets whether this behaviour is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the behaviour name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => "Color Density";

        /// <summary>
        /// Gets the binding requirements.
        /// </summary>
        /// <value>The binding requirements.</value>
        public BindingRequirements? BindingRequirements => new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Color, true);

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.Graphics.Direct3D11.Particles.ColorDensity"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        public ColorDensity(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorDensityShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        /// <summary>
        /// <see cref="T:System.IDisposable"/>
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref cbuffer);
        }

        /// <summary>
        ///  Apply behaviour.
        /// </summary>
        /// <param name="graphicsContext">Graphics context.</param>
        /// <param name="behaviourContext">Behaviours context.</param>
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // With no density texture nothing is dispatched.
            if (DensityTexture != null)
            {
                ColorDensityShaders.ColorWriteMode colorWriteMode;
                // Four-channel float formats (32 or 16 bit) write full RGBA. Every other format
                // writes alpha only.
                if (DensityTexture.Format == SharpDX.DXGI.Format.R32G32B32A32_Float || DensityTexture.Format == SharpDX.DXGI.Format.R16G16B16A16_Float)
                    colorWriteMode = ColorDensityShaders.ColorWriteMode.Rgba;
                else
                    colorWriteMode = ColorDensityShaders.ColorWriteMode.Alpha;
                graphicsContext.SetComputeState(shaders.GetShader(colorWriteMode, behaviourContext.ApplyOnSelection));

                graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
                graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

                graphicsContext.ResourceBindings.AttachTextureReadView(DensityTexture, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

                // A null sampler falls back to the device's linear-clamp preset.
                if (Sampler != null)
                    graphicsContext.ResourceBindings.AttachSampler(Sampler, 0, ResourceBindingStageFlags.Compute);
                else
                    graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Compute);

                behaviourContext.DispatchAll(graphicsContext);
                // The volume is detached from the read slot after the dispatch.
                graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
            }
        }

        /// <summary>
        /// The 64-byte matrix comes first, so DensityFactor sits at offset 64.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public Matrix VolumeTransform;
            public float DensityFactor;
        }
    }
}
