using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;

using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Change the color by particle force behaviour.
    /// </summary>
    public class ColorByForce : IParticleBehaviour, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private ColorByForceShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// The color factor.
        /// </summary>
        public float Factor
        {
            // Write-only. The value goes straight into the buffer copy and is uploaded on the next
            // Apply with a curve.
            set => this.bufferData.factor = value;
        }

        // Curve map

        /// <summary>
        /// The color texture curve map.
        /// </summary>
        public Texture1dReadView CurveTexture;

        /// <summary>
        /// Texture curve sampler.
        /// </summary>
        public SamplerState CurveSampler;

        /// <summary>
        /// The color write mode.
        /// </summary>
        public ColorByForceShaders.ColorWriteMode ColorWriteMode;

        /// <summary>
        /// Gets the behaviour kind.
        /// </summary>
        /// <value>The kind.</value>
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PreIntegrate;

        /// <summary>
        /// Gets or sets whether this behaviour is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the behaviour name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => "Color By Force";

        /// <summary>
        /// Gets the binding requirements.
        /// </summary>
        /// <value>The binding requirements.</value>
        public BindingRequirements? BindingRequirements => new BindingRequirements(ParticleAttribute.Force, ParticleAttribute.Color, true);

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.Graphics.Direct3D11.Particles.ColorByForce"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        public ColorByForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorByForceShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            ColorWriteMode = ColorByForceShaders.ColorWriteMode.Rgba;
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
            // With no curve texture nothing is dispatched and colours stay unchanged.
            if (CurveTexture != null)
            {
                // More than one array slice selects the array shader. curveCount is updated only
                // here.
                if (CurveTexture.ParentTexture.Description.ArraySize > 1)
                {
                    bufferData.curveCount = (uint)CurveTexture.ParentTexture.Description.ArraySize;
                    graphicsContext.SetComputeState(shaders.GetCurveArrayShader(ColorWriteMode, behaviourContext.ApplyOnSelection));
                }
                else
                {
                    graphicsContext.SetComputeState(shaders.GetCurveShader(ColorWriteMode, behaviourContext.ApplyOnSelection));
                }

                // The curve uses the first free read slot and is detached after the dispatch.
                graphicsContext.ResourceBindings.AttachTextureReadView(CurveTexture, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachSampler(CurveSampler, 0, ResourceBindingStageFlags.Compute);

                graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
                graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

                behaviourContext.DispatchAll(graphicsContext);
                graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
            }
        }

        /// <summary>
        /// 8 bytes: factor at offset 0 and curveCount at offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public float factor;
            public uint curveCount;
        }
    }
}
