using System;
using System.Runtime.InteropServices;
using SharpDX;

using SeldaVik.Core.Graphics;

using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Bounds behaviour locks the particles inside a bounding area.
    /// </summary>
    public class Bounds : IParticleBehaviour, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private BoundsShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Gets or sets whether this behaviour is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the behaviour kind.
        /// </summary>
        /// <value>The kind.</value>
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PostIntegrate;

        /// <summary>
        /// . Gets the behaviour binding requirements.
        /// </summary>
        /// <value>The binding requirements.</value>
        public BindingRequirements? BindingRequirements
        {
            // Origin mode also reads InitialPosition; the other modes read nothing and write only
            // Position.
            get
            {
                if (Mode == BoundsMode.Origin)
                    return new BindingRequirements(ParticleAttribute.InitialPosition, ParticleAttribute.Position, true);
                return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Position, true);
            }
        }

        /// <summary>
        /// Gets the behaviour name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => "Bounds";

        /// <summary>
        /// Minimum bounding area.
        /// </summary>
        public Vector3 MinimumBounds;

        /// <summary>
        /// Maximum bounding area.
        /// </summary>
        public Vector3 MaximumBounds;

        /// <summary>
        /// The behaviour mode.
        /// </summary>
        public BoundsMode Mode;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SeldaVik.Graphics.Direct3D11.Particles.Bounds"/> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        public Bounds(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BoundsShaders>();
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
            // The public fields are copied into the buffer on every Apply, so changes take effect
            // on the next dispatch.
            this.bufferData.MinBounds = MinimumBounds;
            this.bufferData.MaxBounds = MaximumBounds;

            // Any mode other than Origin or Wrap falls through to clamp.
            if (Mode == BoundsMode.Origin)
                graphicsContext.SetComputeState(shaders.GetOriginShaders(behaviourContext.ApplyOnSelection));
            else if (Mode == BoundsMode.Wrap)
                graphicsContext.SetComputeState(shaders.GetWarpShader(behaviourContext.ApplyOnSelection));
            else //  Mode == BoundsMode.Clamp
                graphicsContext.SetComputeState(shaders.GetClampShaders(behaviourContext.ApplyOnSelection));

            // The buffer is uploaded before being attached to slot 0 for the dispatch.
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        /// <summary>
        /// Mirrors the shader constant layout. Vector3 (12 bytes) plus pad (4 bytes) puts MaxBounds
        /// at offset 16, a 16-byte register boundary.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        private struct data
        {
            public Vector3 MinBounds;
            float pad;
            public Vector3 MaxBounds;
        }

        /// <summary>
        /// The bounds behaviour mode.
        /// </summary>
        public enum BoundsMode
        {
            /// <summary>
            /// The wrap mode.
            /// </summary>
            Wrap,
            /// <summary>
            /// The origin mode.
            /// </summary>
            Origin,
            /// <summary>
            /// The clamp mode.
            /// </summary>
            Clamp,
        }
    }
}
