using System;
using System.Runtime.InteropServices;
using SharpDX;

using SeldaVik.Core.Graphics;

using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Apply kinematic transform to position and velocity.
    /// </summary>
    public class KinematicTransform : IParticleBehaviour, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private KinematicTransformShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Gets or sets whether this behaviour is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the behaviour name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => "Kinematic Transform";

        /// <summary>
        /// Gets the behaviour kind.
        /// </summary>
        /// <value>The kind.</value>
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PostIntegrate;

        /// <summary>
        /// Gets the binding requirements.
        /// </summary>
        /// <value>The binding requirements.</value>
        public BindingRequirements? BindingRequirements => new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Position | ParticleAttribute.Velocity, true);

        /// <summary>
        /// The offset matrix.
        /// </summary>
        public Matrix OffsetMatrix;

        /// <summary>
        /// The velocity scale factor.
        /// </summary>
        public float VelocityScale;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.Graphics.Direct3D11.Particles.KinematicTransform"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        public KinematicTransform(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<KinematicTransformShaders>();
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
            // Transposed on every Apply to match the shader matrix layout, so the public field
            // stays in normal order.
            this.bufferData.OffsetMatrix = Matrix.Transpose(OffsetMatrix);
            this.bufferData.VelocityScale = VelocityScale;

            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        /// <summary>
        /// The 64-byte matrix comes first, so VelocityScale follows at offset 64.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public Matrix OffsetMatrix;
            public float VelocityScale;
        }
    }
}
