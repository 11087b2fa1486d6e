/*
 * Pushes every particle by one fixed vector on the GPU. The vector lives in a constant buffer that
 * keeps its own data, so setting PositionForce only changes the CPU copy. Each Apply binds the
 * chosen shader, uploads and attaches that buffer, and dispatches.
 */
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ConstantForce : IParticleBehaviour, IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private ConstantForceShaders shaders;

        private DynamicConstantBufferWithData<Vector3> constantBuffer;


        /// <summary>
        /// Write-only; the new value reaches the GPU on the next Apply, not when it is set.
        /// </summary>
        public Vector3 PositionForce { set => constantBuffer.Data = value; }

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.ForceField;
        public bool Enabled { get; set; }
        public string Name => "Constant Force";
        public BindingRequirements? BindingRequirements { get => new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Force, true); }

        public ConstantForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ConstantForceShaders>(SchaderCollectionStorage.PreferShared);

            // Slot 0 and the compute stage are fixed here, and AttachToDefaultSlot in Apply reuses
            // them.
            this.constantBuffer = graphicsDevice
                .ResourceFactory
                .CreateDynamicConstantBufferWithData<Vector3>(0, ResourceBindingStageFlags.Compute);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetPositionShader(behaviourContext.ApplyOnSelection));   // set the shader
            constantBuffer.AttachToDefaultSlot(graphicsContext);                                                    // write to the constant buffer
            behaviourContext.DispatchAll(graphicsContext);                                                          // dispatch calls to the GPU
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);

            SeldaVik.Core.Utilities.SafeDispose(ref constantBuffer);
        }
    }
}
