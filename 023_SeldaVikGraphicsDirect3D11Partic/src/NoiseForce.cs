/*
 * Applies a force derived from noise to each particle on the GPU, sampled at its position. The
 * setters write frequency, offset, strength, epsilon and an absolute flag into a padded CPU-side
 * struct. Each Apply binds the shader variant, uploads the struct to constant slot 0 and
 * dispatches over the particles.
 */
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class NoiseForce : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        NoiseForceShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public string Name => "Noise Force Field";
        public Vector3 Strength { set => bufferData.CurlStrength = value; }
        public Vector3 Frequency { set => bufferData.Frequency = value; }
        public Vector3 Offset { set => bufferData.Offset = value; }
        public float Epsilon { set => bufferData.Epsilon = value; }
        /// <summary>
        /// Stored as an int, 1 for true and 0 for false, since the constant buffer holds it as a
        /// 4-byte integer.
        /// </summary>
        public bool Absolute { set => bufferData.Absolute = value ? 1 : 0; }

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true); }

        public NoiseForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<NoiseForceShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            // The constant buffer is disposed first, then the shared shader collection is
            // released.
            cbuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// The struct's layout mirrors the shader's constant buffer in 16-byte rows, so any change
        /// must be made on both sides.
        /// </summary>
        struct data
        {
            public Vector3 Frequency;
            /// <summary>
            /// Padding that ends the Frequency row so CurlStrength starts on a fresh 16-byte
            /// boundary; removing it would shift every later field on the GPU side.
            /// </summary>
            public float _dummy;
            public Vector3 CurlStrength;
            /// <summary>
            /// Padding after CurlStrength so Offset begins its own 16-byte row.
            /// </summary>
            public float _dummy2;
            public Vector3 Offset;
            /// <summary>
            /// Epsilon fills out the Offset row, so it needs no padding before Absolute.
            /// </summary>
            public float Epsilon;
            public int Absolute;
        }
    }
}
