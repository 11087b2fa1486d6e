using System;
using System.Runtime.InteropServices;
using SharpDX;

using SeldaVik.Core.Graphics;

using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Morph a particle origin.
    /// </summary>
    public class MorphOrigin : IParticleBehaviour, IDisposable
    {
        /// <summary>
        /// Moves Position toward InitialPosition by Amount. Amount is copied into the buffer on
        /// each Apply.
        /// </summary>
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private MorphOriginShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Gets the behaviour kind.
        /// </summary>
        /// <value>The kind.</value>
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PostIntegrate;

        /// <summary>
        /// Gets the behaviour name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => "Morph Origin";

        /// <summary>
        /// Gets the binding requirements.
        /// </summary>
        /// <value>The binding requirements.</value>
        public BindingRequirements? BindingRequirements => new BindingRequirements(ParticleAttribute.InitialPosition, ParticleAttribute.Position, true);

        /// <summary>
        /// Morph amount.
        /// .</summary>
        public float Amount;

        /// <summary>
        /// Gets or sets whether this behaviour is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.Graphics.Direct3D11.Particles.MorphOrigin"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        public MorphOrigin(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MorphOriginShaders>();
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
            this.bufferData.Amount = Amount;

            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        /// <summary>
        /// A single float; the buffer size follows this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public float Amount;
        }
    }
}
