/*
 * Adds a random push to each particle on the GPU, using a fixed table of random vectors and a new
 * start offset into that table on every run. The constructor builds the shader pair, a constant
 * buffer and the random table once. Each Apply copies Strength and a fresh offset into the
 * CPU-side struct, uploads it to constant slot 0, binds the table at the context's first read slot
 * and dispatches over the particles.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths.Generators;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class BrownianForce : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        BrownianForceShaders shaders;

        Random randomGenerator = new Random();
        data bufferData;
        DynamicConstantBuffer cbuffer;

        StructuredBufferReadView randomBufferView;

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public string Name => "Brownian Force";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Force, true); }
        public Vector3 Strength;

        public BrownianForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BrownianForceShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // The table is generated once per instance and never rewritten, so it lives in an
            // immutable buffer; only its read view is kept as a field.
            var randomBuffer = RandomGenerator.GenerateVector3(1 << 16, 10, 1.0f);
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(randomBuffer, randomBuffer.Length))
            {
                randomBufferView = buffer.AcquireReadView();
            }

            // Taken from the array's length rather than a constant, so the count the shader sees
            // matches what the generator actually returned.
            bufferData.RandomCount = randomBuffer.Length;
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            bufferData.Strength = Strength;
            // Next(65536) yields 0 to 65535, so each Apply starts reading the table at a different
            // place.
            bufferData.RandomOffset = randomGenerator.Next(1 << 16);
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(randomBufferView, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref randomBufferView);
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
        }

        /// <summary>
        /// Uploaded as one constant buffer: Strength (12 bytes) and RandomOffset (4 bytes) fill the
        /// first 16-byte row, so field order must match the shader's declaration.
        /// </summary>
        struct data
        {
            public Vector3 Strength;
            public int RandomOffset;

            public int RandomCount;
        }
    }
}
