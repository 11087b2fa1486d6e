/*
 * Applies spring forces along particle strands as a force field behaviour. Callers set the public
 * constant data, the strand count, the resolution and the rest-length flag. Apply chooses the
 * matching SpringShaders variant, uploads bufferData unchanged, attaches the particle count
 * handler and dispatches over strands rather than over particles. Dispose frees the constant
 * buffer and returns the shader collection to its factory.
 */
using System;
using SharpDX;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class StrandSpringForce : IParticleBehaviour, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SpringShaders shaders;

        /// <summary>
        /// Every Apply uploads this struct as it is, so callers edit its fields directly; there is
        /// no copy step from separate public fields as in the jitter behaviours.
        /// </summary>
        public data bufferData;
        private DynamicConstantBuffer cbuffer;
        public int StrandCount;

        public bool useInitialAsRestLength;

        public SpringShaders.Resolutions Resolution;

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.ForceField; } }
        public bool Enabled { get; set; }
        public string Name { get { return "Strands Springs"; } }
        public BindingRequirements? BindingRequirements
        {
            get
            {
                ParticleAttribute attr = ParticleAttribute.Position | ParticleAttribute.Velocity;
                // Initial positions join the read set whenever the flag is on, even when selection
                // makes GetShader pick the selection variant instead.
                if (useInitialAsRestLength)
                    attr |= ParticleAttribute.InitialPosition;
                return new BindingRequirements(attr, ParticleAttribute.Force, true);
            }
        }

        public struct data
        {
            public Vector3 Strength;
            public float RestLength;
            public float Stiffness;
            public float Damping;
        }

        public StrandSpringForce(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpringShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader(Resolution, behaviourContext.ApplyOnSelection, useInitialAsRestLength));
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            behaviourContext.CountHandler.Attach(graphicsContext);
            // Dispatches StrandCount units, one per strand, not one per particle.
            graphicsContext.DispatchX(StrandCount);
        }
    }
}
