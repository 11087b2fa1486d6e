/*
 * Attracts particles toward one point on the GPU, using Position, Mass and Strength. The setters
 * write straight into a CPU-side struct. Each Apply binds the shader variant, uploads the struct
 * to constant slot 0 and dispatches. Until a setter is called, each value stays at its default of
 * zero.
 */
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GravityFieldForce : IParticleBehaviour, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        GravityFieldForceShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        public string Name => "Gravity Field";
        /// <summary>
        /// Write-only; like Position and Mass, the value is held on the CPU until the next Apply
        /// uploads it.
        /// </summary>
        public float Strength { set => bufferData.Strength = value; }
        public Vector3 Position { set => bufferData.Position = value; }
        public float Mass { set => bufferData.Mass = value; }

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.Force, true); }
        
        public GravityFieldForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GravityFieldForceShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetPositionShader(behaviourContext.ApplyOnSelection));
            // The struct is uploaded on every Apply, even when no setter has changed it.
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }

        /// <summary>
        /// Position (12 bytes) and Mass (4 bytes) fill the first 16-byte row and Strength starts
        /// the next, so field order must match the shader.
        /// </summary>
        struct data
        {
            public Vector3 Position;
            public float Mass;
            public float Strength;
        }
    }
}
