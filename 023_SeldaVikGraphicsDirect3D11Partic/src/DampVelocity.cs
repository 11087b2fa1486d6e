using System;
using System.Runtime.InteropServices;
using SharpDX;

using SeldaVik.Core.Graphics;

using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Damp and clamp particles velocity.
    /// </summary>
    public class DampVelocity : IParticleBehaviour, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private DampVelocityShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Behaviour name.
        /// </summary>
        public string Name => "Damp Velocity";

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
        /// Gets the binding requirements.
        /// </summary>
        /// <value>The binding requirements.</value>
        public BindingRequirements? BindingRequirements => new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Velocity, true);

        /// <summary>
        /// Maximum particle velocity.
        /// .</summary>
        public Vector3 MaxVelocity;

        /// <summary>
        /// Velocity damping amount.
        /// .</summary>
        public float DampAmount;
 
        /// <summary>
        /// The live behaviour mode.
        /// </summary>
        public Mode BehaviourMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.Graphics.Direct3D11.Particles.DampVelocity"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        public DampVelocity(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DampVelocityShaders>();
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
            // Fields are copied into the buffer each Apply.
            this.bufferData.MaxVelocity = MaxVelocity;
            this.bufferData.DampVelocity = DampAmount;

            // Damp and Clamp pick single shaders; any other value uses the combined damp-and-clamp
            // shader.
            if (BehaviourMode == Mode.Damp)
                graphicsContext.SetComputeState(shaders.GetDampShader(behaviourContext.ApplyOnSelection));
            else if (BehaviourMode == Mode.Clamp)
                graphicsContext.SetComputeState(shaders.GetClampShader(behaviourContext.ApplyOnSelection));
            else
                graphicsContext.SetComputeState(shaders.GetDampClampShader(behaviourContext.ApplyOnSelection));

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        /// <summary>
        /// MaxVelocity (12 bytes) and DampVelocity (4 bytes) fill exactly one 16-byte register.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public Vector3 MaxVelocity;
            public float DampVelocity;
        }
 
        public enum Mode
        {
            Damp,

            Clamp,

            DampandClamp,
        }
    }
}
