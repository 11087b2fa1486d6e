/*
 * Pulls particles toward their starting positions on the GPU, reading current and initial position
 * and writing force. Amount is a plain public field. Each Apply copies it into the CPU-side
 * struct, uploads the struct to constant slot 0 and dispatches. No extra resource is bound, so the
 * shader reads only the particle attributes and this single value.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ForceOrigin : IParticleBehaviour, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        ForceOriginShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        /// <summary>
        /// A plain field, not a setter-backed property; it reaches the GPU only because Apply
        /// copies it into bufferData on each call.
        /// </summary>
        public float Amount;

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public string Name => "Force to Origin";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.Position | ParticleAttribute.InitialPosition, ParticleAttribute.Force, true); }
        public bool Enabled { get; set; }

        public ForceOrigin(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceOriginShaders>(SchaderCollectionStorage.PreferShared);
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            bufferData.Amount = Amount;

            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            // Frees the constant buffer before releasing the shared shader collection.
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// A single float; the shader-side constant buffer must declare just this one value.
        /// </summary>
        struct data
        {
            public float Amount;
        }
    }
}
