/*
 * Applies a flocking force on the GPU, reading each particle's position and velocity and writing
 * force. The caller fills the public bufferData struct and targetBuffer directly. Each Apply
 * uploads the struct to constant slot 0, binds targetBuffer at the context's first read slot and
 * dispatches. targetBuffer is not disposed here, so whoever supplies it keeps ownership.
 */
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class Flock : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        FlockShaders shaders;

        /// <summary>
        /// Public and uploaded whole on each Apply, so direct edits to its fields take effect on
        /// the next dispatch.
        /// </summary>
        public data bufferData;
        public StructuredBufferReadView targetBuffer;
        DynamicConstantBuffer cbuffer;

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public string Name => "Flock";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position | ParticleAttribute.Velocity, ParticleAttribute.Force, true); }


        public Flock(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FlockShaders>(SchaderCollectionStorage.PreferShared);

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            ComputeShaderResource cs;

            cs = shaders.GetShader(behaviourContext.ApplyOnSelection);

            graphicsContext.SetComputeState(cs);
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            // targetBuffer is bound every time, whether or not useTargetBuffer is set.
            graphicsContext.ResourceBindings.AttachBufferReadView(targetBuffer, behaviourContext.StartReadSlot, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
        }

        /// <summary>
        /// Laid out in declaration order into the constant buffer, so adding or reordering fields
        /// means changing the shader's declaration to match.
        /// </summary>
        public struct data
        {
            public bool useTargetBuffer;
            public uint targetBufferCount;
            public float targetWeight;

            public float AlignmentDistance, SeparationDistance, CohesionDistance;
            public float AlignStrength, SeparationStrength, CohesionStrength;
        }
    }
}
