/*
 * Offsets the position of emitted particles on the GPU using a fixed table of random vectors. The
 * constructor builds the shader collection, a dynamic constant buffer and an immutable table of
 * 65536 vectors. Each Apply copies Amount and Seed into the constant data, binds the shader, the
 * constant buffer and the table at compute slot 0, then dispatches over the emitted particles.
 * Dispose frees the constant buffer and the table view and releases the shaders.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class PositionJitter : IParticleBehaviour, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private JitterShaders shaders;

        private data bufferData;
        private DynamicConstantBuffer cbuffer;
        private StructuredBufferReadView jitterBufferView;
        public Vector3 Amount;
        public int Seed;

        public string Name { get { return "Position Jitter"; } }
        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.PostEmitInitializer; } }
        /// <summary>
        /// Reads no attributes and writes Position.
        /// </summary>
        public BindingRequirements? BindingRequirements { get { return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Position, true); } }
        public bool Enabled { get; set; }

        private struct data
        {
            public Vector3 Amount;
            public uint JitterCount;
            public uint JitterSeed;
        }

        public PositionJitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<JitterShaders>();
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
            // Only the read view is kept. The buffer object leaves the using block right after the
            // view is acquired, and the view itself is disposed in Dispose.
            using (var jitterBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(RandomGenerator.GenerateVector3(65536, 0, 1)))
                jitterBufferView = jitterBuffer.AcquireReadView();

            // This must equal the element count passed to the generator above, so change both
            // 65536 values together.
            bufferData.JitterCount = 65536;
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            bufferData.Amount = Amount;
            // A negative seed wraps on the cast, so -1 becomes 4294967295.
            bufferData.JitterSeed = (uint)Seed;
            graphicsContext.SetComputeState(shaders.ApplyPosition());
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(jitterBufferView, 0, ResourceBindingStageFlags.Compute);
            behaviourContext.DispatchEmitted(graphicsContext);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref jitterBufferView);
            // The shader collection came from the factory, so it is handed back with Release
            // instead of being disposed here.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
