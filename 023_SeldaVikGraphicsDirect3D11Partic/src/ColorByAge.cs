using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;

using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Change the color by particle age behaviour.
    /// </summary>
    public class ColorByAge : IParticleBehaviour, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private ColorByAgeShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// The color speed factor.
        /// </summary>
        public float Speed
        {
            // Write-only. The value goes straight into the buffer copy and is uploaded on the next
            // Apply with a curve.
            set => this.bufferData.speed = value;
        }

        // curve map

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
        public ColorByAgeShaders.ColorWriteMode ColorWriteMode;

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
        public string Name => "Color By Age";

        /// <summary>
        /// Gets the binding requirements.
        /// </summary>
        /// <value>The binding requirements.</value>
        public BindingRequirements? BindingRequirements => new BindingRequirements(ParticleAttribute.Age, ParticleAttribute.Color, true);

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.Graphics.Direct3D11.Particles.ColorByAge"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        public ColorByAge(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorByAgeShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            ColorWriteMode = ColorByAgeShaders.ColorWriteMode.Rgba;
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
            // With no curve texture nothing is dispatched and particle colours stay unchanged.
            if (CurveTexture != null)
            {
                // A texture array with more than one slice selects the array shader. curveCount is
                // only set in that branch and otherwise keeps its last value.
                if (CurveTexture.ParentTexture.Description.ArraySize > 1)
                {
                    this.bufferData.curveCount = (uint)CurveTexture.ParentTexture.Description.ArraySize;
                    graphicsContext.SetComputeState(shaders.GetCurveArrayShader(ColorWriteMode, behaviourContext.ApplyOnSelection));
                }
                else
                {
                    graphicsContext.SetComputeState(shaders.GetCurveShader(ColorWriteMode, behaviourContext.ApplyOnSelection));
                }

                // The curve goes in the first read slot after the particle views, and it is
                // detached after the dispatch so the slot does not keep holding it.
                graphicsContext.ResourceBindings.AttachTextureReadView(CurveTexture, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachSampler(CurveSampler, 0, ResourceBindingStageFlags.Compute);

                graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
                graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

                behaviourContext.DispatchAll(graphicsContext);
                graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);
            }
        }

        /// <summary>
        /// 8 bytes: speed at offset 0 and curveCount at offset 4, in the order the shader expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public float speed;
            public uint curveCount;
        }
    }
}
